/*
 * Converts points into the coordinate system of a measurement line given by an A point and an E
 * point, and writes each point's ordinate and abscissa to the protocol through Projekt.Lst.
 * Execute reads one A line with an optional anlege mass, then one E line with an optional measured
 * end mass, which computes the line parameters in the Rechner. Any number of U lines follow, each
 * naming an existing point to convert. BerechneParameter must run before
 * ProtokolliereUmgeformtenPunkt, because UMPunkt uses the parameters it computes.
 */
using CaldeLor.Lib.Base;
using CaldeLor.Lib.TechMath;

namespace CaldeLor.Vdat.Base;

public class UmformungAufMessungslinieAktion : BerechnungsAktion
{
  private enum LineArt
  {
    A,
    E,
    U
  }

  /// <summary>
  /// Set once the line parameters are computed, so the column header appears only before the first
  /// converted point.
  /// </summary>
  private bool Ueberschrift;

  public UmformungAufMessungslinieAktion(Projekt projekt) : base(projekt) { }

  public void AddInhalt(string nummer, string? mass = null)
  {
    string inhalt = nummer.PadLeft(Punkt.BreitePunktnummer);
    if (!string.IsNullOrEmpty(mass))
    {
      inhalt += " " + mass.PadLeft(Spb);
    }
    Inhalt.AddLast(inhalt);
  }

  public void BerechneParameter(AccuracyValue? endMassGem)
  {
    Ueberschrift = true;
    Rechner rechner = Projekt.Rechner;
    // Without a measured end length, the Rechner's EndMassGer is used.
    rechner.EndMassGem = endMassGem ?? rechner.EndMassGer;
    rechner.UMBerechneParameter();
    ProtokolliereAEMass(true);
  }

  public void ProtokolliereUmgeformtenPunkt(Punkt up)
  {
    Rechner rechner = Projekt.Rechner;
    // Converts the point with the line parameters stored in the Rechner by BerechneParameter.
    Coordinate coord = rechner.UMPunkt(up.Koordinate);
    if (Ueberschrift)
    {
      Ueberschrift = false;
      Projekt.Lst($"{"Ordinate".PadLeft(Spb)} {"Abszisse".PadLeft(Spb)}");
    }
    Projekt.Lst($"{coord.Rechts.ToString(rechner.Laengengenauigkeit, Spb)} {coord.Hoch.ToString(rechner.Laengengenauigkeit, Spb)} {"".PadLeft(Spb)} {up}");
  }

  public override void Execute()
  {
    int zeile = 0;
    LineArt lineArt = LineArt.A;
    Punkt punktA = InitPunkt;
    AccuracyValue anlegeMass = AccuracyValue.Null;

    try
    {
      Init();
      foreach (string zeileninhalt in Inhalt)
      {
        zeile++;
        if (zeileninhalt.StartsWith('#'))
        {
          Projekt.Lst(zeileninhalt.TrimStart('#').Trim());
          continue;
        }
        switch (lineArt)
        {
          case LineArt.A:
            string[] aPkt = zeileninhalt.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (aPkt.Length > 0)
            {
              if (!Projekt.Punktverwaltung.TryGetValue(aPkt[0], out punktA!))
              {
                throw new MsgException($"Punkt {aPkt[0]} ist nicht vorhanden.");
              }
              // The anlege mass stays AccuracyValue.Null when it is missing or given as the dummy
              // value.
              if (aPkt.Length > 1 && !IsDummyValue(aPkt[1]))
              {
                anlegeMass = new AccuracyValue(aPkt[1]);
              }
              lineArt++;
            }
            else
            {
              throw new MsgException("Erwarte A-Pkt [Anlegemaß].");
            }

            break;
          case LineArt.E:
            string[] ePkt = zeileninhalt.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
            AccuracyValue? endMassGem;
            if (ePkt.Length > 0)
            {
              if (!Projekt.Punktverwaltung.TryGetValue(ePkt[0], out Punkt punktE))
              {
                throw new MsgException($"Punkt {ePkt[0]} ist nicht vorhanden.");
              }
              // BerechneAEMass runs before BerechneParameter, which may fall back to the Rechner's
              // EndMassGer.
              BerechneAEMass(punktA, punktE, anlegeMass);
              endMassGem = ePkt.Length > 1 && !IsDummyValue(ePkt[1]) ? new AccuracyValue(ePkt[1]) : null;
              lineArt++;
            }
            else
            {
              throw new MsgException("Erwarte E-Pkt [Endmaß].");
            }

            BerechneParameter(endMassGem);
            break;
          case LineArt.U:
            string[] uPkt = zeileninhalt.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
            // The state stays U, so each further line converts one more point.
            if (uPkt.Length > 0)
            {
              if (!Projekt.Punktverwaltung.TryGetValue(uPkt[0], out Punkt? punktU))
              {
                throw new MsgException($"Punkt {uPkt[0]} ist nicht vorhanden.");
              }
              ProtokolliereUmgeformtenPunkt(punktU);
            }
            else
            {
              throw new MsgException("Erwarte U-Pkt.");
            }
            break;
        }
      }
    }
    catch (Exception ex)
    {
      Projekt.Lst(ex.Message);
      // The message is logged, then rethrown with a line number: Zeile plus the count within
      // Inhalt, which includes remark lines.
      throw new MsgException($"Zeile {Zeile + zeile}: {ex.Message}");
    }
    finally
    {
      Done();
    }
  }
}
