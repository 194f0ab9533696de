/*
 * Computes and lists new points from polar observations. A start point line and an end point line
 * with the observed direction set the orientation. The end line may also carry a slope distance
 * and zenith that give the measured end distance. Each further line gives a new point number,
 * direction, slope distance, optional zenith and option. BerechneParameter prepares the shared
 * Projekt.Rechner and arms the header. Each new point then passes through
 * BerechneNeuPunktKoordinate and SaveNeuPunkt, and the logged polar values are read back from that
 * Rechner.
 */
using System;
using CaldeLor.Lib.Base;
using CaldeLor.Lib.TechMath;

namespace CaldeLor.Vdat.Base
{
    public class PolaraufnahmeAktion : BerechnungsAktion
    {
        /// <summary>
        /// Set by BerechneParameter and cleared by the first SaveNeuPunkt, so the header appears
        /// once per parameter block.
        /// </summary>
        private bool Ueberschrift = false;
        public PolaraufnahmeAktion(Projekt projekt) : base(projekt) { }

        /// <summary>
        /// Resets the Rechner and applies the project's polar length precision before the prolog;
        /// Execute calls it first inside its try.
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
            // Omitted values leave no gap, so giving a zenith without a slope distance would shift
            // it into the distance column Execute reads.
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
            // The start and end measures are formed from the two points only, without an
            // Anlegemaß.
            BerechneAEMass(punktA, punktE);
            rechner.Anschlussrichtung = anri;
            // Execute sets sstr and zenit together, so a slope distance on the E line always takes
            // this branch.
            if (sstr.HasValue && zenit.HasValue)
            {
                rechner.EndMassGem = rechner.Horizontalstrecke(sstr.Value, zenit.Value);
                ProtokolliereAEMass(sstr.Value, zenit.Value);
            }
            else
            {
                // Without a measured distance, EndMassGer is used so EndMassGem is always set.
                rechner.EndMassGem = rechner.EndMassGer;
                ProtokolliereAEMass(false);
            }
            Projekt.Lst("Anschlussrichtung " + rechner.Anschlussrichtung.ToString(rechner.Winkelgenauigkeit, Spb) +
                " T " + rechner.Richtungswinkel.ToString(rechner.Winkelgenauigkeit, Spb));
        }

        /// <summary>
        /// Berechnet die Koordinate des Neupunkts.
        /// </summary>
        public Coordinate BerechneNeuPunktKoordinate(AccuracyValue rtg, AccuracyValue sstr, AccuracyValue zenit)
        {
            // Returns a single coordinate; unlike an intersection there is no empty result for
            // Execute to handle.
            return Projekt.Rechner.PONeupunkt(rtg, sstr, zenit);
        }

        public void SaveNeuPunkt(Punkt punktN, Option option)
        {
            var rechner = Projekt.Rechner;
            if (Ueberschrift)
            {
                Ueberschrift = false;
                Projekt.Lst($"{"Richtung".PadLeft(Spb)} {"S-Str".PadLeft(Spb)} {"Zenit".PadLeft(Spb)} {"Horizont".PadLeft(Spb)}");
            }
            // PORtg, POSStr, POZenit and POHorz are read from the Rechner after PONeupunkt, so
            // this follows BerechneNeuPunktKoordinate for the same point; angles use
            // Winkelgenauigkeit and lengths Laengengenauigkeit.
            Projekt.Lst($"{rechner.PORtg.ToString(rechner.Winkelgenauigkeit, Spb)} {rechner.POSStr.ToString(rechner.Laengengenauigkeit, Spb)} {rechner.POZenit.ToString(rechner.Winkelgenauigkeit, Spb)} {rechner.POHorz.ToString(rechner.Laengengenauigkeit, Spb)} {NeuPunkt(punktN, option)}");
        }

        /// <summary>
        /// lineArt++ relies on this order; once at N, every following line is a new point.
        /// </summary>
        private enum LineArt { A, E, N }
        
        public override void Execute()
        {
            int linenum = 0;
            var lineArt = LineArt.A;
            // Placeholder replaced by the A line before it is used.
            var punktA = new Punkt("");
            Punkt punktE;
            var anri = new AccuracyValue();
            AccuracyValue? sstr = null;
            AccuracyValue? zenit = null;
            // Default zenith for the E line and for N lines without a usable zenith column.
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
                                // Point and direction are required. A third word adds a slope
                                // distance and a fourth a zenith; otherwise zenitdef is used.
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
                                BerechneParameter(punktA, punktE, anri, sstr, zenit);
                                break;
                            case LineArt.N:
                                words = line.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
                                // Number, direction and slope distance are required; a parse error
                                // in them is reported with the line position.
                                if (words.Length > 2)
                                {
                                    var nummer = words[0];
                                    var rtg = new AccuracyValue(words[1]);
                                    var sstrecke = new AccuracyValue(words[2]);
                                    AccuracyValue zeni;
                                    Option option;
                                    if (words.Length > 3)
                                    {
                                        // The fourth word is tried as an option first. Example:
                                        // "201 123.4560 45.67 neu" with "neu" recognised keeps
                                        // zenitdef. "201 123.4560 45.67 99.8765 mittel" parses the
                                        // zenith and takes the option from the fifth word.
                                        option = GetOption(words[3].ToLower());
                                        if (option == Option.ohne)
                                        {
                                            // A dummy value in the zenith column keeps zenitdef
                                            // while still allowing a fifth-word option.
                                            zeni = IsDummyValue(words[3]) ? zenitdef : new AccuracyValue(words[3]);
                                            if (words.Length > 4)
                                                option = GetOption(words[4].ToLower());
                                        }
                                        else
                                        {
                                            zeni = zenitdef;
                                        }
                                    }
                                    else
                                    {
                                        zeni = zenitdef;
                                        option = Option.ohne;
                                    }
                                    // The new Punkt is built from the computed coordinate and
                                    // passed straight on for listing.
                                    var punktN = new Punkt(nummer, BerechneNeuPunktKoordinate(rtg, sstrecke, zeni));
                                    SaveNeuPunkt(punktN, option);
                                }
                                else
                                {
                                    throw new MsgException("Erwarte N-Pkt R S-Str [Zenit] [mittel/neu].");
                                }
                                    break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Projekt.Lst(exc.Message);
                // Lists the raw message, then rethrows it with Zeile plus the lines read so far,
                // comments included.
                throw new MsgException($"Zeile {Zeile + linenum}: {exc.Message}"); 
            }
            finally
            {
                // Done runs in every case, also when Init throws.
                Done();
            }
        }
    }
}
