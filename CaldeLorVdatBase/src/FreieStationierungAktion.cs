/*
 * Reads the text lines in Inhalt as a fixed sequence of stages and computes a station point from
 * them, plus new or stake-out points from that station. The stages are A-point lines, a parameter
 * count, one station line, and then any number of point lines; the LineArt value moves forward as
 * each stage ends. Every parsed step passes its values to the shared Projekt.Rechner through its
 * FS methods and then writes a formatted row to the listing. Init must run first because it resets
 * the Rechner and PNrAs, and BerechneParameter later pairs PNrAs with the Rechner's residuals by
 * position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CaldeLor.Lib.Base;
using CaldeLor.Lib.TechMath;


namespace CaldeLor.Vdat.Base
{
    public class FreieStationierungAktion : BerechnungsAktion
    {
        /// <summary>
        /// Stages in the order Execute expects them; Execute advances with lineArt++, so the
        /// declaration order is the required input order.
        /// </summary>
        private enum LineArt { A, P, S, NAB }

        /// <summary>
        /// Records which table header was written last, so a header is repeated only when the
        /// output switches between Aufnahme rows and Absteckung rows.
        /// </summary>
        private enum Mode { None, Aufnahme, Absteckung };
        private Mode Ueberschrift;

        /// <summary>
        /// Point numbers of the A-points, in the same order they were passed to FSAddIdentPunkte;
        /// the residual list is labelled by zipping against this order, so both must stay in step.
        /// </summary>
        private readonly List<string> PNrAs = new();

        public FreieStationierungAktion(Projekt projekt) : base(projekt) { }

        /// <summary>
        /// Execute calls this before it parses anything; clearing PNrAs keeps labels from an
        /// earlier run from shifting the residual pairing.
        /// </summary>
        public override void Init()
        {
            Projekt.Rechner.Init();
            Projekt.Rechner.Laengengenauigkeit = Projekt.PolarLaengengenauigkeit;

            LstProlog();

            Projekt.Rechner.FSInit();
            PNrAs.Clear();
        }

        /// <summary>
        /// Builds one input line in the layout Execute parses: the point number padded to
        /// Punkt.BreitePunktnummer, then each non-empty value padded to Spb, then the option name.
        /// Omitted values leave no placeholder, so later values move left; for example,
        /// AddInhalt("7", sstrecke: "10.5") gives the two tokens "7" and "10.5", which the A stage
        /// rejects.
        /// </summary>
        public void AddInhalt(string pnr, string richtung = null, string sstrecke = null, string zenit = null, Option option = Option.ohne)
        {
            string inhalt = pnr.PadLeft(Punkt.BreitePunktnummer);

            if (!string.IsNullOrEmpty(richtung))
                inhalt += " " + richtung.PadLeft(Spb);
            if (!string.IsNullOrEmpty(sstrecke))
                inhalt += " " + sstrecke.PadLeft(Spb);
            if (!string.IsNullOrEmpty(zenit))
                inhalt += " " + zenit.PadLeft(Spb);
            if (option != Option.ohne)
                inhalt += $" {option}";

            Inhalt.AddLast(inhalt);
        }

        /// <summary>
        /// Adds the bare integer line that the P stage reads as the parameter count.
        /// </summary>
        public void AddInhalt(int parameter)
        {
            Inhalt.AddLast(parameter.ToString());
        }

        /// <summary>
        /// Column headers matching the four value columns of the rows written by AddAnschlussPunkt.
        /// </summary>
        private void ProtokolliereAnschlusspunkteUeberschrift()
        {
            Projekt.Lst($"{"Richtung".PadLeft(Spb)} {"S-Str".PadLeft(Spb)} {"Zenit".PadLeft(Spb)} {"Horizont".PadLeft(Spb)}");
        }

        /// <summary>
        /// Übergibt einen Anschlusspunkt an den Rechner und protokolliert ihn
        /// </summary>
        /// <param name="punktA">Punkt</param>
        /// <param name="rtg">Richtung</param>
        /// <param name="sstr">Schrägstrecke</param>
        /// <param name="zenit">Zenit</param>
        public void AddAnschlussPunkt(Punkt punktA, AccuracyValue rtg, AccuracyValue sstr, AccuracyValue zenit)
        {
            var rechner = Projekt.Rechner;

            // Checked before FSAddIdentPunkte adds the point, so the header is written only while
            // the count is still zero, ahead of the first A-point.
            if (rechner.KTCountIdentPunkte == 0)
                ProtokolliereAnschlusspunkteUeberschrift();

            // The Rechner and PNrAs are extended together so that the residual at position i
            // belongs to PNrAs[i].
            rechner.FSAddIdentPunkte(punktA.Koordinate, rtg, sstr, zenit);
            PNrAs.Add(punktA.Nummer);

            // The row prints the Rechner's PO values with its own precisions, not the raw
            // arguments.
            Projekt.Lst($"{rechner.PORtg.ToString(rechner.Winkelgenauigkeit, Spb)} {rechner.POSStr.ToString(rechner.Laengengenauigkeit, Spb)} {rechner.POZenit.ToString(rechner.Winkelgenauigkeit, Spb)} {rechner.POHorz.ToString(rechner.Laengengenauigkeit, Spb)} {punktA}");
        }

        public void BerechneParameter(int parameter)
        {
            // Resets the header state so that the first point row after the parameter block writes
            // its header again.
            Ueberschrift = Mode.None;
            var rechner = Projekt.Rechner;
            rechner.FSBerechneParameter(parameter);
            Projekt.Lst($"{rechner.KTParameter} Parameter O {rechner.O.ToString(rechner.Wirkstellen)} A {rechner.A.ToString(rechner.Wirkstellen)} Maßstab {rechner.Massstab.ToString(rechner.Wirkstellen)} Verdrehung {rechner.KTVerdrehung.ToString(rechner.Winkelgenauigkeit, Spb)}");

            // The residual table and the mean errors are written only when there are more than two
            // A-points; with two or fewer, only the parameter line appears.
            if (rechner.KTCountIdentPunkte > 2)
            {
                Projekt.Lst($"Restklaffungen");
                Projekt.Lst($"{"Punkt".PadLeft(Punkt.BreitePunktnummer)} {"Rechts".PadLeft(Spb)} {"Hoch".PadLeft(Spb)}");

                // Zip pairs each residual with the point number at the same position and stops at
                // the shorter sequence, so any surplus entries on either side are not listed.
                foreach (var coordKlaffung in rechner.KTRestklaffungen().Zip(PNrAs, Tuple.Create))
                {
                    Projekt.Lst($"{coordKlaffung.Item2.PadLeft(Punkt.BreitePunktnummer)} {coordKlaffung.Item1.Rechts.ToString(rechner.Koordinatengenauigkeit, Spb)} {coordKlaffung.Item1.Hoch.ToString(rechner.Koordinatengenauigkeit, Spb)}");
                }

                Projekt.Lst($"Mittlerer Koordinatenfehler {rechner.KTMiKooFehler.ToString(rechner.Koordinatengenauigkeit, Spb)} Mittlerer Längenfehler {rechner.KTMiLaeFehler.ToString(rechner.Koordinatengenauigkeit, Spb)}");
            }
        }

        /// <summary>
        /// Execute reads this in the S stage, after BerechneParameter has run FSBerechneParameter.
        /// </summary>
        public Coordinate GetStandpunktKoordinate()
        {
            var rechner = Projekt.Rechner;
            return rechner.FSStandpunkt;
        }

        public void SaveStandpunkt(Punkt punktN, Option option)
        {
            // The label is padded to 4*Spb+3, the width of four value columns and their three
            // separating spaces, so the point lines up with the point column of the other rows;
            // with Spb of 10 that is 43 characters.
            Projekt.Lst("Standpunkt".PadRight(4 * Spb + 3) + " " + NeuPunkt(punktN, option));
        }

        /// <summary>
        /// SaveNeuPunkt prints the Rechner's PO values, so Execute calls it right after this
        /// computation for the same point.
        /// </summary>
        public Coordinate BerechneNeuPunktKoordinate(AccuracyValue rtg, AccuracyValue sstr, AccuracyValue zenit)
        {
            return Projekt.Rechner.FSBerechneNeuPunktKoordinate(rtg, sstr, zenit);
        }

        public void SaveNeuPunkt(Punkt punktN, Option option)
        {
            var rechner = Projekt.Rechner;

            if (Ueberschrift != Mode.Aufnahme)
            {
                Ueberschrift = Mode.Aufnahme;
                Projekt.Lst($"{"Richtung".PadLeft(Spb)} {"S-Str".PadLeft(Spb)} {"Zenit".PadLeft(Spb)} {"Horizont".PadLeft(Spb)} Polaraufnahme");
            }

            Projekt.Lst($"{rechner.PORtg.ToString(rechner.Winkelgenauigkeit, Spb)} {rechner.POSStr.ToString(rechner.Laengengenauigkeit, Spb)} {rechner.POZenit.ToString(rechner.Winkelgenauigkeit, Spb)} {rechner.POHorz.ToString(rechner.Laengengenauigkeit, Spb)} {NeuPunkt(punktN, option)}");
        }

        /// <summary>
        /// FSAbsteckPunkt runs before the header check and the row, because the row prints PORtg
        /// and POHorz from the Rechner.
        /// </summary>
        public void ProtokolliereAbsteckPunkt(Punkt punkt)
        {
            var rechner = Projekt.Rechner;
            rechner.FSAbsteckPunkt(punkt.Koordinate);

            if (Ueberschrift != Mode.Absteckung)
            {
                Ueberschrift = Mode.Absteckung;
                // The blank of 2*Spb+1 covers two value columns and one separator, so the point
                // name stays in the same column as in the four-value rows.
                Projekt.Lst($"{"Richtung".PadLeft(Spb)} {"Horizont".PadLeft(Spb)} {"".PadLeft(2 * Spb + 1)} Polarabsteckung");
            }

            Projekt.Lst($"{rechner.PORtg.ToString(rechner.Winkelgenauigkeit, Spb)} {rechner.POHorz.ToString(rechner.Laengengenauigkeit, Spb)} {"".PadLeft(2 * Spb + 1)} {punkt}");
        }

        public override void Execute()
        {
            // Counts every line, comment lines included, so that Zeile + zeile in the error
            // message gives the absolute input line.
            int zeile = 0;
            LineArt lineArt = LineArt.A;
            // Zenith used when a line gives none or when IsDummyValue accepts the given token.
            var zenitdef = new AccuracyValue(100d, 0f);

            try
            {
                Init();

                foreach (var inhalt in Inhalt)
                {
                    zeile++;
                    // Lines starting with '#' go to the listing without the '#' and surrounding
                    // blanks, and they do not advance the stage.
                    if (inhalt.StartsWith('#'))
                        Projekt.Lst(inhalt.TrimStart('#').Trim());
                    else
                    {
                        switch (lineArt)
                        {
                            case LineArt.A:
                                string[] a = inhalt.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                                // Three or more tokens form an A-point line: number, direction and
                                // slope distance, with an optional fourth token for the zenith.
                                if (a.Length > 2)
                                {
                                    if (!Projekt.Punktverwaltung.TryGetValue(a[0], out Punkt punktA))
                                        throw new MsgException("Punkt " + a[0] + " ist nicht vorhanden.");

                                    var rtg = new AccuracyValue(a[1]);
                                    var sstr = new AccuracyValue(a[2]);

                                    var zenit = 
                                        a.Length > 3 ?
                                            !IsDummyValue(a[3]) ? 
                                                new AccuracyValue(a[3])
                                                : zenitdef
                                            : zenitdef;

                                    AddAnschlussPunkt(punktA, rtg, sstr, zenit);
                                }
                                else
                                {
                                    // A single token ends the A stage, and that same line is the
                                    // parameter count. The stage is advanced here and goto case
                                    // LineArt.P parses it, whose own increment then lands on S;
                                    // for example, after the A-points, the line "4" runs
                                    // BerechneParameter(4) and moves on to the station line.
                                    if (a.Length == 1)
                                    {
                                        lineArt++;
                                        goto case LineArt.P;
                                    }
                                    else
                                        throw new MsgException("Erwarte A-Pkt R S-Str [Zenit].");
                                }
                                break;
                            case LineArt.P:

                                string[] p = inhalt.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                                // Any line that does not start with an integer stops the run with
                                // an error.
                                if (p.Length == 0 || !int.TryParse(p[0], out int parameter))
                                    throw new MsgException("Erwarte Parameter (3 oder 4).");
                                else
                                    lineArt++;

                                BerechneParameter(parameter);
                                break;
                            case LineArt.S:

                                // Exactly one line names the station; the optional second token is
                                // read as its option, and the stage then moves to NAB for all
                                // later lines.
                                string[] s = inhalt.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                                if (s.Length == 0)
                                    throw new MsgException("Erwarte N-Pkt [mittel/neu].");

                                var pnr = s[0];
                                var option = Option.ohne;

                                if (s.Length > 1)
                                {
                                    option = GetOption(s[1].ToLower());
                                }

                                var execStP = GetStandpunktKoordinate();
                                var execStandpunkt = new Punkt(pnr, execStP);

                                SaveStandpunkt(execStandpunkt, option);
                                lineArt++;
                                break;
                            case LineArt.NAB:
                                string[] ns = inhalt.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                                // In NAB, one token means a stake-out of a point already in
                                // Punktverwaltung, three or more tokens mean a new point from
                                // direction and distance, and two tokens are an error.
                                if (ns.Length == 1)
                                {
                                    if (!Projekt.Punktverwaltung.TryGetValue(ns[0], out Punkt punkt))
                                        throw new MsgException("Punkt " + ns[0] + " ist nicht vorhanden.");

                                    ProtokolliereAbsteckPunkt(punkt);
                                }
                                else if (ns.Length > 2)
                                {
                                    string neuPunktNr = ns[0];
                                    var rtg = new AccuracyValue(ns[1]);
                                    var sstr = new AccuracyValue(ns[2]);
                                    var zenit = zenitdef;


                                    Option neuOption;

                                    // The fourth token is read as an option first; only when
                                    // GetOption returns ohne is it taken as the zenith, and then a
                                    // fifth token may carry the option. So "N R S mittel" and "N R
                                    // S Z neu" are both accepted.
                                    if (ns.Length > 3)
                                    {
                                        neuOption = GetOption(ns[3].ToLower());

                                        if (neuOption == Option.ohne)
                                        { 
                                            zenit =
                                                !IsDummyValue(ns[3]) ?
                                                    new AccuracyValue(ns[3])
                                                    : zenitdef; 


                                            if (ns.Length > 4)
                                                neuOption = GetOption(ns[4].ToLower());
                                        }
                                    }
                                    else
                                    {
                                        neuOption = Option.ohne;
                                    }
                                    var execNeuKoordinate = BerechneNeuPunktKoordinate(rtg, sstr, zenit);
                                    var execNeuPunkt = new Punkt(neuPunktNr, execNeuKoordinate);
                                    SaveNeuPunkt(execNeuPunkt, neuOption);
                                }
                                else
                                {
                                    throw new MsgException("Erwarte Abst-Pkt oder N-Pkt R S-Str [Zenit] [mittel/neu].");
                                }

                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Projekt.Lst(ex.Message);
                throw new MsgException("Zeile " + (Zeile + zeile) + ": " + ex.Message);
            }
            finally
            {
                // Done runs whether parsing succeeded or failed.
                Done();
            }
        }
    }
}
