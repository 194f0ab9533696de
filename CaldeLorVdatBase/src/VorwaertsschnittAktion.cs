/*
 * Computes new points by forward intersection from the content lines. An A line names a station,
 * and the following E line names a target point and the direction measured to it. After two such
 * A/E pairs the calculator's parameters are computed. Every later line is an N line giving a new
 * number, two directions and an optional option; from these the calculator derives a coordinate,
 * which is listed with the directions. Directions, parameters and results are held in the
 * project's Rechner, so for each intersection the calls must run in the order pairs, parameters,
 * new points.
 */
using System.Text;
using CaldeLor.Lib.Base;
using CaldeLor.Lib.TechMath;

namespace CaldeLor.Vdat.Base;

public class VorwaertsschnittAktion : BerechnungsAktion
{
    /// <summary>
    /// Kind of the next expected non-comment line: station, target with direction, or new point;
    /// lineArt++ relies on this member order.
    /// </summary>
    private enum LineArt
    {
        A,
        E,
        N
    }

    public VorwaertsschnittAktion(Projekt projekt) : base(projekt)
    {
    }

    /// <summary>
    /// Builds a content line in fixed columns: the number padded to the point number width, each
    /// given direction padded to Spb, and the option name unless it is ohne.
    /// </summary>
    public void AddInhalt(string pnr, string? richtung1 = null, string? richtung2 = null, Option option = Option.ohne)
    {
        var sb = new StringBuilder();
        sb.Append(pnr.PadLeft(Punkt.BreitePunktnummer));
        if (!string.IsNullOrEmpty(richtung1))
        {
            sb.Append(' ');
            sb.Append(richtung1.PadLeft(Spb));
        }
        if (!string.IsNullOrEmpty(richtung2))
        {
            sb.Append(' ');
            sb.Append(richtung2.PadLeft(Spb));
        }
        if (option != Option.ohne)
        {
            sb.Append(' ');
            sb.Append(option.ToString());
        }
        Inhalt.AddLast(sb.ToString());
    }

    private void ProtokolliereAnschlusspunkteUeberschrift()
    {
        this.Projekt.Lst("Richtung".PadLeft(Spb));
    }

    /// <summary>
    /// The index tells the calculator which slot this pair fills; index 0 also lists the column
    /// heading first.
    /// </summary>
    public void AddAnschlussPunkt(int idx, Punkt punktA, Punkt punktE, AccuracyValue rtg)
    {
        Rechner rechner = this.Projekt.Rechner;
        if (idx == 0)
        {
            this.ProtokolliereAnschlusspunkteUeberschrift();
        }
        rechner.VSAddIdentPunkte(idx, punktA.Koordinate, punktE.Koordinate, rtg);
        this.Projekt.Lst($"{rtg.ToString(rechner.Winkelgenauigkeit, Spb)} {punktA} {punktE}");
    }

    /// <summary>
    /// BerechneParameter sets this flag so that the first new point after it lists the "Rtg 1"/"Rtg
    /// 2" heading once.
    /// </summary>
    private bool Ueberschrift;
    public void BerechneParameter()
    {
        this.Ueberschrift = true;
        this.Projekt.Rechner.VSBerechneParameter();
    }

    public List<Coordinate> BerechneNeuPunktKoordinate(AccuracyValue rtg1, AccuracyValue rtg2)
    {
        return this.Projekt.Rechner.VSBerechneNeuPunktKoordinate(rtg1, rtg2);
    }

    public void SaveNeuPunkt(Punkt punktN, Option option)
    {
        Rechner rechner = this.Projekt.Rechner;
        if (this.Ueberschrift)
        {
            this.Ueberschrift = false;
            this.Projekt.Lst("Rtg 1".PadLeft(Spb) + " " + "Rtg 2".PadLeft(Spb));
        }
        // The listed directions are the ones the calculator holds, followed by blank space as wide
        // as two direction columns.
        this.Projekt.Lst($"{rechner.VSRtg1.ToString(rechner.Winkelgenauigkeit, Spb)} {rechner.VSRtg2.ToString(rechner.Winkelgenauigkeit, Spb)} {"".PadLeft(2 * Spb + 2)} {NeuPunkt(punktN, option)}");
    }

    public override void Execute()
    {
        int line = 0;
        int iAnschlusspunkt = 0;
        LineArt lineArt = LineArt.A;
        // refPunkt carries the station from an A line to the following E line.
        Punkt? refPunkt = InitPunkt;
        try
        {
            this.Init();
            foreach (string s in this.Inhalt)
            {
                line++;
                if (s.StartsWith('#'))
                {
                    this.Projekt.Lst(s.TrimStart('#').Trim());
                    continue;
                }
                switch (lineArt)
                {
                    case LineArt.A:
                        string[] aPkt = s.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
                        if (aPkt.Length == 0)
                        {
                            throw new MsgException("Erwarte A-Pkt");
                        }
                        if (!this.Projekt.Punktverwaltung.TryGetValue(aPkt[0], out refPunkt))
                        {
                            throw new MsgException("Punkt " + aPkt[0] + " ist nicht vorhanden.");
                        }
                        lineArt++;
                        break;
                    case LineArt.E:
                        string[] ePkt = s.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
                        if (ePkt.Length <= 1)
                        {
                            throw new MsgException("Erwarte E-Pkt R.");
                        }
                        if (!this.Projekt.Punktverwaltung.TryGetValue(ePkt[0], out var foundPunkt))
                        {
                            throw new MsgException("Punkt " + ePkt[0] + " ist nicht vorhanden.");
                        }
                        var rtg = new AccuracyValue(ePkt[1]);
                        // Pairs are counted across lines: the first E line returns to A for the
                        // second station, and the second moves on to N and computes the
                        // parameters.
                        this.AddAnschlussPunkt(iAnschlusspunkt++, refPunkt, foundPunkt, rtg);
                        if (iAnschlusspunkt == 2)
                        {
                            // From here on every non-comment line is read as an N line.
                            lineArt++;
                            BerechneParameter();
                        }
                        else
                        {
                            lineArt = LineArt.A;
                        }
                        break;
                    case LineArt.N:
                        string[] nPkt = s.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
                        if (nPkt.Length <= 2)
                        {
                            throw new MsgException("Erwarte N-Pkt R1 R2 [mittel/neu].");
                        }
                        string nummer = nPkt[0];
                        AccuracyValue rtg1 = new AccuracyValue(nPkt[1]);
                        AccuracyValue rtg2 = new AccuracyValue(nPkt[2]);
                        Option option;
                        if (nPkt.Length > 3)
                        {
                            // The option word is lowered before GetOption reads it.
                            option = GetOption(nPkt[3].ToLower());
                        }
                        else
                        {
                            option = Option.ohne;
                        }
                        List<Coordinate> neupunkte = BerechneNeuPunktKoordinate(rtg1, rtg2);
                        // Only the first returned coordinate is used; an empty result is listed
                        // and the line is skipped without aborting.
                        if (neupunkte.Count > 0)
                        {
                            Punkt punktN = new Punkt(nummer, neupunkte[0]);
                            SaveNeuPunkt(punktN, option);
                            continue;
                        }
                        this.Projekt.Lst("Neupunkt " + nummer + " konnte nicht berechnet werden.");
                        break;
                }
            }
        }
        catch (Exception e)
        {
            this.Projekt.Lst(e.Message);
            // line counts the content lines reached, comment lines included, up to the failing
            // one.
            throw new MsgException($"Zeile {this.Zeile + line}: {e.Message}");
        }
        finally
        {
            this.Done();
        }
    }
}
