/*
 * Computes a traverse from Inhalt lines: a far target for the start, then the start point, then
 * one line per traverse point with angle B and distance S, and finally a closing line of point
 * number and angle only that names the far target at the end. Each point line is computed at once
 * through the Rechner's PZ methods but only cached in NeupunktParameters. The closing line makes
 * BerechnePolygonzug run the Rechner's closure and recompute every cached coordinate. Rows are
 * written only afterwards by SaveNeuPunkte, so the listing shows adjusted coordinates whenever the
 * traverse was closed.
 */
using System;
using System.Collections.Generic;
using CaldeLor.Lib.Base;
using CaldeLor.Lib.TechMath;

namespace CaldeLor.Vdat.Base
{
    public class PolygonzugAktion : BerechnungsAktion
    {
        private Punkt PunktA = new("");

        /// <summary>
        /// After the closing line the stage becomes Error, and every later non-comment line is only
        /// listed as ignored.
        /// </summary>
        private enum LineArt { AF, A, NEF, Error }

        private readonly List<NeupunktParameter> NeupunktParameters = new();

        /// <summary>
        /// One cached traverse row. Punkt is settable because BerechnePolygonzug replaces it with
        /// the recomputed coordinate, and an S equal to AccuracyValue.Null marks the far-target
        /// entry appended at closure.
        /// </summary>
        private class NeupunktParameter(Punkt p, Option o, AccuracyValue b, AccuracyValue s)
        {
            public Punkt Punkt { get; set; } = p;
            public Option Option { get; } = o;
            public AccuracyValue B { get; } = b;
            public AccuracyValue S { get; } = s;
        }

        public PolygonzugAktion(Projekt projekt) : base(projekt) { }

        public override void Init()
        {
            Projekt.Rechner.Init();
            Projekt.Rechner.Laengengenauigkeit = Projekt.PolarLaengengenauigkeit;
            // Clearing the cache keeps points from an earlier Execute out of this traverse.
            NeupunktParameters.Clear();
            LstProlog();
        }

        /// <summary>
        /// Inhalten für den Polygonzug erstellen
        /// </summary>
        /// <param name="nummer">Punktnummer</param>
        /// <param name="b">Brechung, wird bei null oder leer nicht angehängt</param>
        /// <param name="s">Strecke, wird bei null oder leer nicht angehängt</param>
        public void AddInhalt(string nummer, string b = null, string s = null, Option option = Option.ohne)
        {
            // Same layout as the parsed lines; leaving s empty but giving b produces the two-token
            // closing line that the NEF stage treats as the far target.
            var inhalt = nummer.PadLeft(Punkt.BreitePunktnummer);
            if (!string.IsNullOrEmpty(b))
                inhalt += " " + b.PadLeft(Spb);
            if (!string.IsNullOrEmpty(s))
                inhalt += " " + s.PadLeft(Spb);
            if (option != Option.ohne)
                inhalt += $" {option}";

            Inhalt.AddLast(inhalt);
        }

        /// <summary>
        /// Polygonzug berechnen Parameter berechnen
        /// </summary>
        public void BerechneParameter(Punkt punktAF, Punkt punktA)
        {
            PunktA = punktA;

            var rechner = Projekt.Rechner;

            // The Rechner receives the start point first and the far target second, the reverse of
            // this method's parameter order.
            rechner.PZBerechneParameter(punktA.Koordinate, punktAF.Koordinate);
            // A blank of 3*Spb+5 plus one space equals the three-space indent, three Spb columns
            // and their separators of the data rows, so the far target lines up with the point
            // column; with Spb of 10 that is 36 characters.
            Projekt.Lst($"{"".PadLeft(3 * Spb + 5)} {punktAF}");
            Projekt.Lst($"   {"B".PadLeft(Spb)} {"S".PadLeft(Spb)} {"".PadLeft(Spb)} {punktA}");
        }

        /// <summary>
        /// Bekannte Größen an den Rechner übergeben und Koordinaten des neuen Punktes berechnen und zurückgeben
        /// </summary>
        public Coordinate BerechneNeuPunktKoordinate(AccuracyValue b, AccuracyValue s)
        {
            // Gives the provisional coordinate used while parsing; after closure,
            // BerechnePolygonzug replaces it in the cache.
            return Projekt.Rechner.PZBerechneNeuPunktKoordinate(b, s);
        }


        public void CacheNeuPunktParameter(Punkt punktN, Option option, AccuracyValue b, AccuracyValue s)
        {
            // Rows are held back rather than listed, because closure can still change every
            // coordinate.
            NeupunktParameters.Add(new NeupunktParameter(punktN, option, b, s));
        }

        /// <summary>
        /// Polygonzug neu berechnen
        /// </summary>
        /// <param name="punktEF">Endpunkt</param>
        public void BerechnePolygonzug(Punkt punktEF, AccuracyValue b)
        {
            var rechner = Projekt.Rechner;
            // The last cached row must be the traverse end point. Its computed coordinate
            // (punktEgem) and the stored coordinate found by TryGetValue (punktE) both go to the
            // closure. If the closing line arrives before any point line, last is -1 and indexing
            // throws, which Execute reports with the line number.
            int last = NeupunktParameters.Count - 1;
            var punktEgem = NeupunktParameters[last].Punkt;

            if (!TryGetValue(punktEgem, out Punkt punktE))
            {
                throw new Exception("Punkt " + NeupunktParameters[last].Punkt.Nummer + " ist nicht vorhanden.");
            }

            rechner.PZBerechnePolygonzug(punktEgem.Koordinate, punktE.Koordinate, punktEF.Koordinate, b);

            // Every cached row, including the end point, gets a new coordinate computed from its
            // provisional one.
            foreach (var item in NeupunktParameters)
            {
                item.Punkt = new Punkt(item.Punkt.Nummer, rechner.PZBerechneNeuPunktKoordinate(item.Punkt.Koordinate));
            }

            // The far target is appended with S = AccuracyValue.Null so that SaveNeuPunkte can
            // tell a closed traverse from an open one.
            NeupunktParameters.Add(new NeupunktParameter(punktEF, Option.ohne, b, AccuracyValue.Null));
        }

        /// <summary>
        /// Gecachete Polygonzug Parameter werden gespeichert
        /// </summary>
        public void SaveNeuPunkte()
        {
            var rechner = Projekt.Rechner;
            // An empty cache makes [^1] throw here; Execute catches this and reports it with "Ab
            // Zeile".
            bool mitFendpunkt = NeupunktParameters[^1].S == AccuracyValue.Null;
            // A closed traverse ends with the end point and the far target, and both are written
            // separately. For example, three new points give five entries, and the loop lists only
            // the first three as new points.
            int punkte = mitFendpunkt ? NeupunktParameters.Count - 2 : NeupunktParameters.Count;

            for (int i = 0; i < punkte; i++)
            {
                var item = NeupunktParameters[i];
                Projekt.Lst($"   {item.B.ToString(rechner.Winkelgenauigkeit, Spb)} {item.S.ToString(rechner.Laengengenauigkeit, Spb)} {"".PadLeft(Spb)} {NeuPunkt(item.Punkt, item.Option)}");
            }

            if (mitFendpunkt)
            {
                var item = NeupunktParameters[^2];
                // The end point is written as a plain point, not through NeuPunkt, and without an
                // option.
                Projekt.Lst($"   {item.B.ToString(rechner.Winkelgenauigkeit, Spb)} {item.S.ToString(rechner.Laengengenauigkeit, Spb)} {"".PadLeft(Spb)} {item.Punkt}");
                var fp = NeupunktParameters[^1];
                Projekt.Lst($"   {fp.B.ToString(rechner.Winkelgenauigkeit, Spb)} {"".PadLeft(2 * Spb + 1)} {fp.Punkt}");
                // Closure summary: angular misclosure W, longitudinal error L and transverse error
                // Q, each next to the Rechner's allowed value FW, FL and FQ.
                Projekt.Lst($"W {rechner.PZWinkelabschlussfehler.ToString(rechner.Winkelgenauigkeit, Spb)} FW {rechner.PZZulWinkelabschlussfehler.ToString(rechner.Winkelgenauigkeit, Spb)} " +
                    $"L {rechner.PZLaengsfehler.ToString(rechner.Laengengenauigkeit, Spb)} FL {rechner.PZZulLaengsfehler.ToString(rechner.Laengengenauigkeit, Spb)} " +
                    $"Q {rechner.PZQuerfehler.ToString(rechner.Laengengenauigkeit, Spb)} FQ {rechner.PZZulQuerfehler.ToString(rechner.Laengengenauigkeit, Spb)}");
                Projekt.Lst($"{rechner.KTParameter} Parameter O {rechner.O.ToString(rechner.Wirkstellen)} A {rechner.A.ToString(rechner.Wirkstellen)} Maßstab {rechner.Massstab.ToString(rechner.Wirkstellen)} Verdrehung {rechner.KTVerdrehung.ToString(rechner.Winkelgenauigkeit, Spb)}");
            }
        }

        public override void Execute()
        {
            int zeile = 0;
            LineArt lineArt = LineArt.AF;
            // Only a starting value; the AF stage overwrites it through the out argument, and the
            // A stage reads it.
            Punkt punktAF = InitPunkt;

            try
            {
                Init();

                foreach (var inhalt in Inhalt)
                {
                    zeile++;
                    if (inhalt.StartsWith('#'))
                        Projekt.Lst(inhalt.TrimStart('#').Trim());
                    else
                    {
                        switch (lineArt)
                        {
                            case LineArt.AF:
                                string[] a = inhalt.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                                if (a.Length == 0)
                                    throw new MsgException("Erwarte A Fernziel-Pkt.");

                                if (!Projekt.Punktverwaltung.TryGetValue(a[0], out punktAF))
                                {
                                    throw new MsgException("Punkt " + a[0] + " ist nicht vorhanden.");
                                }
                                else
                                {
                                    lineArt++;
                                }
                                break;
                            case LineArt.A:
                                string[] b = inhalt.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                                if (b.Length == 0)
                                    throw new MsgException("Erwarte A-Pkt.");

                                if (!Projekt.Punktverwaltung.TryGetValue(b[0], out Punkt punktA))
                                {
                                    throw new MsgException("Punkt " + b[0] + " ist nicht vorhanden.");
                                }
                                else
                                {
                                    BerechneParameter(punktAF, punktA);
                                    lineArt++;
                                }
                                break;
                            case LineArt.NEF:
                                string[] s = inhalt.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                                // A blank line is skipped only in this stage; it still counts in
                                // zeile.
                                if (s.Length == 0)
                                    continue;

                                var punktNr = s[0];
                                var option = Option.ohne;

                                // A line with only a point number has no effect in this stage.
                                if (s.Length > 1)
                                {
                                    var b1 = new AccuracyValue(s[1]);
                                    AccuracyValue s2;
                                    Coordinate neuPunktKoordinate;
                                    Punkt neuPunkt;

                                    // Three or more tokens are a traverse point with angle,
                                    // distance and an optional option; exactly two tokens are the
                                    // closing line, whose number must exist in Punktverwaltung.
                                    if (s.Length > 2)
                                    {
                                        s2 = new AccuracyValue(s[2]);

                                        if (s.Length > 3)
                                            option = GetOption(s[3].ToLower());

                                        neuPunktKoordinate = BerechneNeuPunktKoordinate(b1, s2);
                                        neuPunkt = new Punkt(punktNr, neuPunktKoordinate);
                                        CacheNeuPunktParameter(neuPunkt, option, b1, s2);

                                    }
                                    else
                                    {
                                        if (!Projekt.Punktverwaltung.TryGetValue(s[0], out Punkt punktEF))
                                        {
                                            throw new MsgException("Punkt " + s[0] + " ist nicht vorhanden.");
                                        }
                                        else
                                        {
                                            BerechnePolygonzug(punktEF, b1);
                                            lineArt++;
                                        }
                                    }
                                }
                                break;
                            default:
                                Projekt.Lst("Zeile " + inhalt + " wird ignoriert.");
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

            // SaveNeuPunkte runs only when parsing finished without an exception. Its errors are
            // not tied to one input line, so the message gives only the starting line Zeile.
            try
            {
                SaveNeuPunkte();
            }
            catch (Exception ex)
            {
                Projekt.Lst(ex.Message);
                throw new MsgException("Ab Zeile " + Zeile + ": " + ex.Message);
            }
            finally
            {
                Done();
            }
        }
    }
}
