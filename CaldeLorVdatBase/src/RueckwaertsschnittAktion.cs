/*
 * Computes a station point from directions to three A-points. The first three non-comment lines
 * each give a point number and a direction, and they are passed to the Rechner with indices 0, 1
 * and 2. Every later non-comment line names a station, calls RSBerechneStandpunkt again and writes
 * the first result to the listing, or a message if there is none. Errors are rethrown with the
 * absolute input line number.
 */
using System;
using System.Collections.Generic;

using CaldeLor.Lib.Base;
using CaldeLor.Lib.TechMath;

namespace CaldeLor.Vdat.Base
{
    public class RueckwaertsschnittAktion : BerechnungsAktion
    {
        /// <summary>
        /// The stage moves from A to S after the third A-point and never moves back.
        /// </summary>
        private enum LineArt { A, S }

        public RueckwaertsschnittAktion(Projekt projekt) : base(projekt) { }

        /// <summary>
        /// Builds a line in the "A-Pkt R" or "N-Pkt [option]" layout that Execute parses; an empty
        /// richtung leaves the line with the point number only.
        /// </summary>
        public void AddInhalt(string pnr, string richtung = null, Option option = Option.ohne)
        {
            string inhalt = pnr.PadLeft(Punkt.BreitePunktnummer);

            if (!string.IsNullOrEmpty(richtung))
            {
                inhalt += " " + richtung.PadLeft(Spb);
            }

            if (option != Option.ohne)
            {
                inhalt += $" {option}";
            }

            Inhalt.AddLast(inhalt);
        }

        private void ProtokolliereAnschlusspunkteUeberschrift()
        {
            Projekt.Lst($"{"Richtung".PadLeft(Spb)}");
        }

        /// <summary>
        /// Übergibt einen Anschlusspunkt an den Rechner und protokolliert ihn
        /// </summary>
        /// <param name="idx">Index des Anschlusspunkts</param>
        /// <param name="punktA">Punkt</param>
        /// <param name="rtg">Richtung</param>
        public void AddAnschlussPunkt(int idx, Punkt punktA, AccuracyValue rtg)
        {
            var rechner = Projekt.Rechner;

            // The header is written only for index 0, so the index given must start at zero for it
            // to appear.
            if (idx == 0)
                ProtokolliereAnschlusspunkteUeberschrift();

            rechner.RSAddIdentPunkte(idx, punktA.Koordinate, rtg);

            // Unlike the other value rows, this one prints the rtg argument itself. The blank of
            // 3*Spb+3 plus the two separating spaces puts the point at 4*Spb+5, the same column as
            // the station label; with Spb of 10 that is 45.
            Projekt.Lst($"{rtg.ToString(rechner.Winkelgenauigkeit, Spb)} {"".PadLeft(3 * Spb + 3)} {punktA}");
        }

        public List<Coordinate> BerechneStandpunktKoordinate()
        {
            var rechner = Projekt.Rechner;
            // The list can hold more than one coordinate or none; Execute uses only the first
            // entry and treats an empty list as no result.
            return rechner.RSBerechneStandpunkt();
        }

        public void SaveStandpunkt(Punkt punktN, Option option)
        {
            Projekt.Lst("Standpunkt".PadRight(4 * Spb + 4) + " " + NeuPunkt(punktN, option));
        }

        public override void Execute()
        {
            int zeile = 0;
            // Used both as the index passed to the Rechner and as the count; the post-increment
            // hands over 0, 1 and 2 and then leaves 3.
            int nrOfAnschlussPkts = 0;
            LineArt lineArt = LineArt.A;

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
                            case LineArt.A:

                                string[] a = inhalt.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                                // A line with fewer than two tokens, including a blank line, stops
                                // the run in this stage.
                                if (a.Length > 1)
                                {
                                    if (!Projekt.Punktverwaltung.TryGetValue(a[0], out Punkt punktA))
                                    {
                                        throw new MsgException("Punkt " + a[0] + " ist nicht vorhanden.");
                                    }

                                    var rtg = new AccuracyValue(a[1]);
                                    AddAnschlussPunkt(nrOfAnschlussPkts++, punktA, rtg);

                                    // Exactly three A-points are read; a fourth non-comment line
                                    // is already parsed as a station line.
                                    if (nrOfAnschlussPkts == 3)
                                    {
                                        lineArt++;
                                    }
                                }
                                else
                                    throw new MsgException("Erwarte A-Pkt R.");

                                break;
                            case LineArt.S:
                                string[] s = inhalt.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                                if (s.Length == 0)
                                    throw new MsgException("Erwarte N-Pkt [mittel/neu].");

                                var pnr = s[0];
                                var option = Option.ohne;

                                if (s.Length > 1)
                                {
                                    option = GetOption(s[1].ToLower());
                                }

                                // The computation is repeated for every station line, because the
                                // stage stays at S.
                                var stpKoordinate = BerechneStandpunktKoordinate();
                                if (stpKoordinate.Count > 0)
                                {
                                    var execStandpunkt = new Punkt(pnr, stpKoordinate[0]);
                                    SaveStandpunkt(execStandpunkt, option);
                                }
                                else
                                {
                                    Projekt.Lst("Standpunkt " + pnr + " konnte nicht berechnet werden.");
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
                // The failure is listed, and the line number in the new message is Zeile plus the
                // count of lines read so far.
                Projekt.Lst(ex.Message);
                throw new MsgException("Zeile " + (Zeile + zeile) + ": " + ex.Message);
            }
            finally
            {
                Done();
            }
        }
    }
}
