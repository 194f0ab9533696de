/*
 * Reads a start point, an end point with an observed direction and an optional slope distance and
 * zenith, then a list of existing points. For each listed point it logs direction, horizontal
 * distance and T. Execute walks Inhalt through the LineArt stages. The E line calls
 * BerechneParameter, which sets the orientation on the shared Projekt.Rechner and arms the header.
 * Each N line calls ProtokolliereAbsteckPunkt, which has the Rechner compute values for that point
 * before listing them.
 */
using System;
using CaldeLor.Lib.Base;
using CaldeLor.Lib.TechMath;

namespace CaldeLor.Vdat.Base
{
    public class PolarabsteckungAktion : BerechnungsAktion
    {
        /// <summary>
        /// True until the first point row after a BerechneParameter call has printed its column
        /// header.
        /// </summary>
        private bool Ueberschrift = false;
        public PolarabsteckungAktion(Projekt projekt) : base(projekt) { }

        /// <summary>
        /// Resets the Rechner, switches its Laengengenauigkeit to the project's polar setting, then
        /// writes the prolog; Execute calls this before any line is read.
        /// </summary>
        public override void Init()
        {
            Projekt.Rechner.Init();
            Projekt.Rechner.Laengengenauigkeit = Projekt.PolarLaengengenauigkeit;
            LstProlog();
        }

        /// <summary>
        /// Fügt ein Aktions-Element hinzu.
        /// </summary>
        public void AddInhalt(string pnr, string? richtung = null, string? sstrecke = null, string? zenit = null, Option option = Option.ohne)
        {
            // Omitted parts leave no placeholder, so a later value moves into an earlier column;
            // for N lines Execute reads only the number anyway.
            string buf = pnr.PadLeft(Punkt.BreitePunktnummer);
            if (!string.IsNullOrEmpty(richtung)) buf += " " + richtung.PadLeft(Spb);
            if (!string.IsNullOrEmpty(sstrecke)) buf += " " + sstrecke.PadLeft(Spb);
            if (!string.IsNullOrEmpty(zenit)) buf += " " + zenit.PadLeft(Spb);
            if (option != Option.ohne) buf += $" {option}";
            Inhalt.AddLast(buf);
        }

        /// <summary>
        /// Berechnet die Parameter des Anschlusspunkts. 
        /// </summary>
        public void BerechneParameter(Punkt punktA, Punkt punktE, AccuracyValue anri, AccuracyValue? sstr = null, AccuracyValue? zenit = null)
        {
            Ueberschrift = true;
            var rechner = Projekt.Rechner;
            // No Anlegemaß is passed here, so the start and end measures come from the two points
            // alone.
            BerechneAEMass(punktA, punktE);
            rechner.Anschlussrichtung = anri;
            // Execute sets both values together whenever a slope distance is read, so EndMassGem
            // becomes the horizontal distance derived from slope distance and zenith.
            if (sstr.HasValue && zenit.HasValue)
            {
                rechner.EndMassGem = rechner.Horizontalstrecke(sstr.Value, zenit.Value);
                ProtokolliereAEMass(sstr.Value, zenit.Value);
            }
            else
            {
                // Without a slope distance, the Rechner's EndMassGer stands in for the measured
                // value.
                rechner.EndMassGem = rechner.EndMassGer;
                ProtokolliereAEMass(false);
            }
            Projekt.Lst("Anschlussrichtung " + rechner.Anschlussrichtung.ToString(rechner.Winkelgenauigkeit, Spb) +
                " T " + rechner.Richtungswinkel.ToString(rechner.Winkelgenauigkeit, Spb));
        }

        public void ProtokolliereAbsteckPunkt(Punkt punkt)
        {
            var rechner = Projekt.Rechner;
            // PAPunkt runs first because the row reads PORtg, POHorz and PORtw from the Rechner
            // afterwards.
            rechner.PAPunkt(punkt.Koordinate);
            if (Ueberschrift)
            {
                Ueberschrift = false;
                Projekt.Lst($"{"Richtung".PadLeft(Spb)} {"Horizont".PadLeft(Spb)} {"T".PadLeft(Spb)}");
            }
            // An empty Spb-wide column pads the row to four value columns before the point text.
            Projekt.Lst($"{rechner.PORtg.ToString(rechner.Winkelgenauigkeit, Spb)} {rechner.POHorz.ToString(rechner.Laengengenauigkeit, Spb)} {rechner.PORtw.ToString(rechner.Winkelgenauigkeit, Spb)} {"".PadLeft(Spb)} {punkt}");
        }

        private enum LineArt { A, E, N }

        public override void Execute()
        {
            int linenum = 0;
            var lineArt = LineArt.A;
            // Placeholder until the A line replaces it; punktE is assigned only by the E line.
            var punktA = new Punkt("");
            Punkt punktE;
            var anri = new AccuracyValue();
            AccuracyValue? sstr = null;
            AccuracyValue? zenit = null;
            // Used as zenith when an E line gives a slope distance without one.
            var zenitdef = new AccuracyValue(100, 0f);
            try
            {
                Init();
                foreach (var line in Inhalt)
                {
                    linenum++;
                    if (line.StartsWith('#'))
                    {
                        Projekt.Lst(line.TrimStart('#').Trim());
                    }
                    else
                    {
                        switch (lineArt)
                        {
                            case LineArt.A:
                                var words = line.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
                                if (words.Length >= 1)
                                {
                                    if (!Projekt.Punktverwaltung.TryGetValue(words[0], out punktA))
                                    {
                                        throw new MsgException($"Punkt {words[0]} ist nicht vorhanden.");
                                    }
                                    lineArt++;
                                }
                                else
                                {
                                    throw new MsgException("Erwarte A-Pkt.");
                                }
                                break;
                            case LineArt.E:
                                words = line.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
                                // Point and direction are required. Example: "E1 123.4567 45.321"
                                // gives sstr 45.321 and zenit = zenitdef; a fourth word would be
                                // parsed as the zenith.
                                if (words.Length > 1)
                                {
                                    if (!Projekt.Punktverwaltung.TryGetValue(words[0], out punktE))
                                    {
                                        throw new MsgException($"Punkt {words[0]} ist nicht vorhanden.");
                                    }
                                    anri = new AccuracyValue(words[1]);
                                    lineArt++;
                                    if (words.Length > 2)
                                    {
                                        sstr = new AccuracyValue(words[2]);
                                        zenit = words.Length > 3 ? new AccuracyValue(words[3]) : zenitdef;
                                    }
                                }
                                else
                                {
                                    throw new MsgException("Erwarte E-Pkt Anri [S-Str] [Zenit].");
                                }
                                // Reached only after a successful E parse, because the else branch
                                // throws.
                                BerechneParameter(punktA, punktE, anri, sstr, zenit);
                                break;
                            case LineArt.N:
                                words = line.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
                                // Only words[0] is evaluated; the stage stays N, so every
                                // remaining line is another point to list.
                                if (words.Length >= 1)
                                {
                                    if (!Projekt.Punktverwaltung.TryGetValue(words[0], out Punkt punktN))
                                    {
                                        throw new MsgException($"Punkt {words[0]} ist nicht vorhanden.");
                                    }
                                    ProtokolliereAbsteckPunkt(punktN);
                                }
                                else
                                {
                                    throw new MsgException("Erwarte A-Pkt.");
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Projekt.Lst(exc.Message);
                // The raw message goes to the listing, then a MsgException carries Zeile plus
                // lines read, comments included.
                throw new MsgException($"Zeile {Zeile + linenum}: {exc.Message}");
            }
            finally
            {
                // Done runs whether the loop finished or an error was rethrown.
                Done();
            }
        }
    }
}
