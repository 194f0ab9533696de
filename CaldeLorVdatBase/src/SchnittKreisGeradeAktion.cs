/*
 * Intersects a line through a start and an end point with a circle given by a centre point and
 * radius. It lists the resulting points in ascending order of their abscissa along that line.
 * Execute reads Inhalt in four stages. The A and E lines fix the line and its measures through
 * BerechneAEMass and BerechneParameter. The M line calls BerechneNeuPunkteKoordinate, which
 * returns all intersections sorted by abscissa. Each N line consumes the next one through a shared
 * enumerator, and SaveNeuPunkt numbers and lists it.
 */
using System;
using System.Collections.Generic;
using CaldeLor.Lib.Base;
using CaldeLor.Lib.TechMath;

namespace CaldeLor.Vdat.Base
{
    /// <summary>
    /// Bestimmung des Schnittpunktes zwischen kreisförmige Art (Kreis, Kreisbogen) und gerade Linie. 
    /// <nl/>Zu den kreisförmige Art gehören alle kreisförmige Begrenzungen, gleich welchen Verbands sie angehören und auch die durch die Überschneidung von mehreren 
    /// kreisförmigen Verbänden entstandene Bogenstücke. 
    /// </summary>
    public class SchnittKreisGeradeAktion : BerechnungsAktion
    {
        /// <summary>
        /// Unlike the other actions, this one keeps no header flag; SaveNeuPunkt prints its header
        /// when n is 1.
        /// </summary>
        public SchnittKreisGeradeAktion(Projekt projekt) : base(projekt) { }

        /// <summary>
        /// Fügt ein Aktions-Element hinzu.
        /// </summary>
        /// <param name="nummer">Punknummer</param>
        /// <param name="mass">Anlegemass</param>
        public void AddInhalt(string nummer, string? mass = null)
        {
            // Used for A, E and M lines: number plus an optional measure or, for the M line, the
            // radius, each right-aligned.
            string buf = nummer.PadLeft(Punkt.BreitePunktnummer);
            if (!string.IsNullOrEmpty(mass)) buf += " " + mass.PadLeft(Spb);
            Inhalt.AddLast(buf);
        }

        /// <summary>
        /// Fügt ein Aktions-Element hinzu.
        /// </summary>

        public void AddInhalt(string nummer, Option option = Option.ohne)
        {
            // Used for N lines: number plus the option name, omitted for Option.ohne.
            string buf = nummer.PadLeft(Punkt.BreitePunktnummer);
            if (option != Option.ohne) buf += $" {option}";
            Inhalt.AddLast(buf);
        }

        /// <summary>
        /// Berechnet die Parameter des Anschlusspunkts. 
        /// </summary>
        public void BerechneParameter(AccuracyValue? endMassGem)
        {
            var rechner = Projekt.Rechner;
            // No KB or BS parameter step runs here; the fallback to EndMassGer keeps EndMassGem
            // set for the later intersection call.
            rechner.EndMassGem = endMassGem ?? rechner.EndMassGer;
            ProtokolliereAEMass(false);
        }

        /// <summary>
        /// Berechnet die Koordinaten der Schnittpunkte und protokolliert sie.
        /// <nl/>
        /// Der Schlüssel der SortedList ist das Abzisse.
        /// </summary>
        /// <param name="punktKM">Projketpunkt des Kurvenmittelpunktes</param>
        /// <param name="radius">Radius der kreisförmige Linie</param>
        public SortedList<AccuracyValue, Coordinate> BerechneNeuPunkteKoordinate(Punkt punktKM, AccuracyValue radius)
        {
            var rechner = Projekt.Rechner;
            // The label is padded to two columns plus a space so the radius lines up under the
            // third value column, followed by the centre point.
            Projekt.Lst($"{"Radius".PadRight(2 * Spb + 1)} {radius.ToString(rechner.Laengengenauigkeit, Spb)} {punktKM}");
            var cords = rechner.KGBerechneNeuPunkte(punktKM.Koordinate, radius);
            // UMBerechneParameter runs once before any UMPunkt call, which gives each intersection
            // its sort key.
            rechner.UMBerechneParameter();
            var sorted = new SortedList<AccuracyValue, Coordinate>();
            foreach (var cord in cords)
            {
                // SortedList.Add throws on an equal key, so two intersections with the same
                // abscissa end the run as an error on the M line.
                sorted.Add(rechner.UMPunkt(cord).Hoch, cord);
            }
            return sorted;
        }

        /// <summary>
        /// Protokolliert die Schnittpunkte.
        /// </summary>
        /// <param name="punktN">Projketpunkt des Schnittpunktes</param>
        /// <param name="option">Option</param>
        /// <param name="n">Nummer des Schnittpunktes.</param>
        /// <param name="abszisse">Abzisse des Schnittpunktes.</param>
        public void SaveNeuPunkt(Punkt punktN, Option option, int n, AccuracyValue abszisse)
        {
            var rechner = Projekt.Rechner;
            // n counts from 1 in Execute, so the header is printed before the first listed
            // intersection only.
            if (n == 1)
            {
                Projekt.Lst($"{"".PadLeft(Spb)} {"Abszisse".PadLeft(Spb)} {"Schnittpunkt".PadLeft(Spb)}");
            }
            // Row: empty column, abscissa, running number, then the point text from NeuPunkt.
            Projekt.Lst($"{"".PadLeft(Spb)} {abszisse.ToString(rechner.Laengengenauigkeit, Spb)} {n.ToString().PadLeft(Spb)} {NeuPunkt(punktN, option)}");
        }

        /// <summary>
        /// lineArt++ steps through A, E, M and N; N is never advanced, so each further line takes
        /// the next intersection.
        /// </summary>
        private enum LineArt { A, E, M, N }

        public override void Execute()
        {
            int linenum = 0;
            // Running number of listed intersections; it is not advanced when no intersection is
            // left.
            int n = 0;
            var lineArt = LineArt.A;
            var punktA = InitPunkt;
            var anlm = AccuracyValue.Null;
            AccuracyValue? endm = null;
            var cords  = new SortedList<AccuracyValue, Coordinate>();
            // Starts on an empty list so the variable is assigned; the M line replaces both list
            // and enumerator.
            IEnumerator<KeyValuePair<AccuracyValue, Coordinate>> crds = cords.GetEnumerator();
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
                                    // Unlike the arc variant, anlm is reset to AccuracyValue.Null
                                    // when the second word is missing or a dummy.
                                    anlm = (words.Length > 1 && !IsDummyValue(words[1])) ? new AccuracyValue(words[1]) : AccuracyValue.Null;
                                    lineArt++;
                                }
                                else
                                {
                                    throw new MsgException("Erwarte A-Pkt [Anlegemaß].");
                                }
                                break;
                            case LineArt.E:
                                words = line.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
                                if (words.Length >= 1)
                                {
                                    if (!Projekt.Punktverwaltung.TryGetValue(words[0], out Punkt punktE))
                                    {
                                        throw new MsgException($"Punkt {words[0]} ist nicht vorhanden.");
                                    }
                                    BerechneAEMass(punktA, punktE, anlm);
                                    // Missing or dummy Endmaß gives null, and BerechneParameter
                                    // then uses EndMassGer.
                                    endm = (words.Length > 1 && !IsDummyValue(words[1])) ? new AccuracyValue(words[1]) : null;
                                    lineArt++;
                                }
                                else
                                {
                                    throw new MsgException("Erwarte E-Pkt.");
                                }
                                // Runs only after a successful E parse, since the else branch
                                // throws.
                                BerechneParameter(endm);
                                break;
                            case LineArt.M:
                                words = line.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
                                // Both centre point and radius are required here.
                                if (words.Length > 1)
                                {
                                    if (!Projekt.Punktverwaltung.TryGetValue(words[0], out Punkt punktKM))
                                    {
                                        throw new MsgException($"Punkt {words[0]} ist nicht vorhanden.");
                                    }
                                    var radius = new AccuracyValue(words[1]);
                                    cords = BerechneNeuPunkteKoordinate(punktKM, radius);
                                    crds = cords.GetEnumerator();
                                    lineArt++;
                                }
                                else
                                {
                                    throw new MsgException("Erwarte M-Pkt [Radius].");
                                }
                                break;
                            case LineArt.N:
                                words = line.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
                                if (words.Length >= 1)
                                {
                                    string nummer = words[0];
                                    Option option = Option.ohne;
                                    if (words.Length > 1)
                                    {
                                        option = GetOption(words[1].ToLower());
                                    }
                                    // Each N line advances the shared enumerator by one. Example:
                                    // with intersections at abscissas 3.20 and 15.80, the first N
                                    // line lists 3.20 as number 1, the second 15.80 as number 2,
                                    // and a third is only logged as not computable.
                                    if (crds.MoveNext())
                                    {
                                        var punktN = new Punkt(nummer, crds.Current.Value);
                                        SaveNeuPunkt(punktN, option, ++n, crds.Current.Key);
                                    }
                                    else
                                    {
                                        Projekt.Lst($"Schnittpunkt {nummer} konnte nicht berechnet werden.");
                                    }
                                }
                                else
                                {
                                    throw new MsgException("Erwarte N-Pkt 1/2 [mittel/neu].");
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Projekt.Lst(exc.Message);
                // The raw message is listed first, then rethrown with Zeile plus lines read,
                // comment lines included.
                throw new MsgException($"Zeile {Zeile + linenum}: {exc.Message}"); 
            }
            finally
            {
                // Done runs after success and after any error.
                Done();
            }
        }
    }
}
