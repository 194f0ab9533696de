/*
 * Parses a list of lines that name a start point with an optional Anlegemaß, an end point with an
 * optional Endmaß, and then any number of new points given by their distances from both ends. It
 * writes each computed new point to the project listing. The AddInhalt overloads build these lines
 * into Inhalt, and Execute reads them back through the LineArt stages. The E line calls
 * BerechneParameter, which prepares the shared Projekt.Rechner. Each N line then calls
 * BerechneNeuPunktKoordinate and SaveNeuPunkt, in that order, because the logged distances are
 * read back from that Rechner.
 */
using System;
using System.Collections.Generic;
using CaldeLor.Lib.Base;
using CaldeLor.Lib.TechMath;

namespace CaldeLor.Vdat.Base
{
    /// <summary>
    /// Bogenschlag: 
    /// <nl/>- Bilden des neuen Punktes mit der Anlegestrecke vom Anfangs- und der Endstrecke vom Endpunkt.
    /// </summary>
    public class BogenschlagAktion : BerechnungsAktion
    {
        /// <summary>
        /// True while the new-point header is still owed; BerechneParameter sets it and the next
        /// SaveNeuPunkt prints the header once and clears it.
        /// </summary>
        private bool Ueberschrift = false;
        public BogenschlagAktion(Projekt projekt) : base(projekt) { }

        /// <summary>
        /// Fügt ein Aktions-Element hinzu.
        /// </summary>
        /// <param name="nummer">Punknummer</param>
        /// <param name="mass">Anlegemass</param>
        public void AddInhalt(string nummer, string? mass = null)
        {
            // Builds an A or E line: the number right-aligned to Punkt.BreitePunktnummer, plus the
            // measure right-aligned to Spb when one is given.
            string buf = nummer.PadLeft(Punkt.BreitePunktnummer);
            if (!string.IsNullOrEmpty(mass)) buf += " " + mass.PadLeft(Spb);
            Inhalt.AddLast(buf);
        }

        /// <summary>
        /// Fügt ein Aktions-Element hinzu.
        /// </summary>
        /// <param name="nummer">Punknummer NP</param>
        /// <param name="san">Seite linke/rechte Seite des Anlegepunktes</param>
        /// <param name="sen">Seite linke/rechte Seite des Endpunktes</param>
        public void AddInhalt(string nummer, string san, string sen, bool links = false, Option option = Option.ohne)
        {
            // Same column order Execute parses for N lines: number, S-AN, S-EN, then the optional
            // word "links" and the option name; Option.ohne adds nothing.
            string buf = $"{nummer.PadLeft(Punkt.BreitePunktnummer)} {san.PadLeft(Spb)} {sen.PadLeft(Spb)}";
            if (links) buf += " links";
            if (option != Option.ohne) buf += $" {option}";
            Inhalt.AddLast(buf);
        }

        /// <summary>
        /// Berechnet die Parameter des Anschlusspunkts. 
        /// </summary>
        public void BerechneParameter(AccuracyValue? endMassGem)
        {
            Ueberschrift = true;
            var rechner = Projekt.Rechner;
            // Without a measured end measure, EndMassGer takes its place, so EndMassGem is set
            // before KBBerechneParameter runs.
            rechner.EndMassGem = endMassGem ?? rechner.EndMassGer;
            rechner.KBBerechneParameter();
            ProtokolliereAEMass(false);
        }

        /// <summary>
        /// Berechnet die Koordinate des Neunpunkts.
        /// </summary>
        public List<Coordinate> BerechneNeuPunktKoordinate(AccuracyValue san, AccuracyValue sen, bool links)
        {
            // Execute uses only the first returned intersection and treats an empty list as a
            // point that cannot be computed.
            return Projekt.Rechner.BSSchnittpunkt(san, sen, links);
        }

        /// <summary>
        /// Protokolliert den Neupunkt.
        /// </summary>
        public void SaveNeuPunkt(Punkt punktN, Option option)
        {
            var rechner = Projekt.Rechner;
            if (Ueberschrift)
            {
                Ueberschrift = false;
                Projekt.Lst($"{"S-AN".PadLeft(Spb)} {"S-EN".PadLeft(Spb)} {"Ordinate".PadLeft(Spb)} {"Abszisse".PadLeft(Spb)}");
            }
            // Distances and abscissa/ordinate are read from the shared Rechner, so this follows
            // BerechneNeuPunktKoordinate for the same point.
            Projekt.Lst($"{rechner.BSStreckeAN.ToString(rechner.Laengengenauigkeit, Spb)} {rechner.BSStreckeEN.ToString(rechner.Laengengenauigkeit, Spb)} {rechner.BSAbsOrd.ToString(rechner.Laengengenauigkeit, Spb)} {NeuPunkt(punktN, option)}");
        }

        /// <summary>
        /// Member order is parse order: lineArt++ moves A to E and E to N, and N is never advanced,
        /// so every later line is another new point.
        /// </summary>
        private enum LineArt { A, E, N }
        
        public override void Execute()
        {
            // Counts every line read, comment lines included; it is added to Zeile for the error
            // position.
            int linenum = 0;
            var lineArt = LineArt.A;
            var punktA = InitPunkt;
            var anlm = AccuracyValue.Null;
            AccuracyValue? endm = null;
            try
            {
                Init();
                foreach (var line in Inhalt)
                {
                    linenum++;
                    // Only a '#' in the first character marks a comment, which goes to the listing
                    // without changing the stage.
                    if (line.StartsWith('#'))
                    {
                        Projekt.Lst(line.TrimStart('#').Trim());
                    }
                    else
                    {
                        switch (lineArt)
                        {
                            case LineArt.A:
                                // Empty entries are removed, so a blank line yields no words and
                                // ends the run with the expectation message.
                                var words = line.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
                                if (words.Length >= 1)
                                {
                                    if (!Projekt.Punktverwaltung.TryGetValue(words[0], out punktA))
                                    {
                                        throw new MsgException($"Punkt {words[0]} ist nicht vorhanden.");
                                    }
                                    if (words.Length > 1)
                                    {
                                        // A dummy measure keeps anlm at AccuracyValue.Null.
                                        if (!IsDummyValue(words[1]))
                                        {
                                            anlm = new AccuracyValue(words[1]);
                                        }
                                    }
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
                                    // No second word, or a dummy one, gives null, and
                                    // BerechneParameter then falls back to EndMassGer.
                                    endm = (words.Length > 1 && !IsDummyValue(words[1])) ? new AccuracyValue(words[1]) : null;
                                    lineArt++;
                                }
                                else
                                {
                                    throw new MsgException("Erwarte E-Pkt [Endmaß].");
                                }
                                // Reached only when the E line parsed, since the else branch
                                // throws.
                                BerechneParameter(endm);
                                break;
                            case LineArt.N:
                                words = line.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
                                if (words.Length > 2)
                                {
                                    string nummer = words[0];
                                    var san = new AccuracyValue(words[1]);
                                    var sen = new AccuracyValue(words[2]);
                                    bool links = false;
                                    Option option = Option.ohne;
                                    if (words.Length > 3)
                                    {
                                        // The fourth word is tried as an option first. Example:
                                        // for "101 12.30 8.75 links neu", if GetOption gives
                                        // Option.ohne for "links", then links becomes true and the
                                        // option comes from "neu". If the fourth word is already
                                        // an option, a fifth word is ignored.
                                        option = GetOption(words[3].ToLower());
                                        if (option == Option.ohne)
                                        {
                                            // A dummy in the fourth column keeps links false but
                                            // still lets a fifth word set the option.
                                            if (!IsDummyValue(words[3]))
                                                links = string.Equals(words[3], "links", StringComparison.CurrentCultureIgnoreCase);
                                            if (words.Length > 4)
                                                option = GetOption(words[4].ToLower());
                                        }
                                    }
                                    var cords = BerechneNeuPunktKoordinate(san, sen, links);
                                    // No intersection is only logged; parsing continues with the
                                    // next line.
                                    if (cords.Count > 0)
                                    {
                                        var punktN = new Punkt(nummer, cords[0]);
                                        SaveNeuPunkt(punktN, option);
                                    }
                                    else
                                    {
                                        Projekt.Lst($"Schnittpunkt {nummer} konnte nicht berechnet werden.");
                                    }
                                }
                                else
                                {
                                    throw new MsgException("Erwarte N-Pkt S-AN S-EN [links] [mittel/neu].");
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The raw message is listed first, then rethrown with the position. Example: with
                // Zeile 20 and a failure on the third line read, the message is "Zeile 23: …".
                Projekt.Lst(exc.Message);
                throw new MsgException($"Zeile {Zeile + linenum}: {exc.Message}"); 
            }
            finally
            {
                // Done runs after success and after any error, including one thrown by Init.
                Done();
            }
        }
    }
}
