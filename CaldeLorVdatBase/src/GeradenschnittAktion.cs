/*
 * Computes where two straight lines intersect, reading them from text input lines and writing a
 * protocol through Projekt.Lst. Execute walks Inhalt as a state machine. An A line and an E line
 * set up each measurement line, and an optional D line turns or shifts it. The same sequence
 * repeats for the second line, and every S line after that computes and logs an intersection
 * point. The AddInhalt overloads build these input lines with fixed-width columns. Line data lives
 * in Projekt.Rechner, so BerechneAEMass and BerechneParameter must run before
 * SetGeradeDurchDrehAbstand stores line i, and both lines must be stored before
 * BerechneNeuPunktKoordinate.
 */
using CaldeLor.Lib.Base;
using CaldeLor.Lib.TechMath;

namespace CaldeLor.Vdat.Base;

public class GeradenschnittAktion : BerechnungsAktion
{
  /// <summary>
  /// Parsing states of Execute in the order the input lines are expected; the A and E states
  /// advance with ++, so member order matters.
  /// </summary>
  private enum LineArt
  {
    A,
    E,
    D,
    S
  }

  public GeradenschnittAktion(Projekt projekt)
    : base(projekt)
  {
  }

  public void AddInhalt(string nummer, string? mass = null)
  {
    string inhalt = nummer.PadLeft(Punkt.BreitePunktnummer);
    if (!string.IsNullOrEmpty(mass))
    {
      inhalt += " " + mass.PadLeft(Spb);
    }
    Inhalt.AddLast(inhalt);
  }

  public void AddInhalt(string nummer, string? drehwinkel = null, string? abstand = null)
  {
    System.Text.StringBuilder sb = new();
    // An empty point number is written as the dummy value so the line still has three columns;
    // Execute then reads the first token as "no D point" through IsDummyValue.
    sb.Append(!string.IsNullOrEmpty(nummer)
        ? nummer.PadLeft(Punkt.BreitePunktnummer)
        : " " + DummyValue.PadLeft(Spb));
    sb.Append(!string.IsNullOrEmpty(drehwinkel) ? " " + drehwinkel!.PadLeft(Spb) : " " + DummyValue.PadLeft(Spb));
    sb.Append(!string.IsNullOrEmpty(abstand) ? " " + abstand!.PadLeft(Spb) : " " + DummyValue.PadLeft(Spb));
    Inhalt.AddLast(sb.ToString());
  }

  /// <summary>
  /// The option's enum name is appended only when it is not Option.ohne, so Execute's S state sees
  /// a second token only in that case.
  /// </summary>
  public void AddInhalt(string nummer, Option option = Option.ohne)
  {
    string inhalt = nummer.PadLeft(Punkt.BreitePunktnummer);
    if (option != Option.ohne)
    {
      inhalt += $" {option}";
    }
    Inhalt.AddLast(inhalt);
  }

  public void BerechneParameter(AccuracyValue? endMassGem)
  {
    Rechner rechner = Projekt.Rechner;
    // Without a measured end length, the Rechner's EndMassGer is used. UMBerechneParameter is not
    // called here; it runs only in ProtokolliereDurchDrehAbstand when a through-point has to be
    // expressed in line coordinates.
    rechner.EndMassGem = endMassGem ?? rechner.EndMassGer;
    ProtokolliereAEMass(false);
  }

  public void SetGeradeDurchDrehAbstand(int i, Punkt? punktD = null, AccuracyValue? drehwinkel = null, AccuracyValue? abstand = null)
  {
    // Stores line i (0 or 1 from Execute) in the Rechner. A missing angle or distance is passed as
    // AccuracyValue.Null, and a missing point as a null coordinate.
    Projekt.Rechner.GSSetGeradeFromAE(i, punktD?.Koordinate, drehwinkel ?? AccuracyValue.Null, abstand ?? AccuracyValue.Null);
  }

  public void ProtokolliereDurchDrehAbstand(Punkt? punktD, AccuracyValue? drehwinkel, AccuracyValue? abstand)
  {
    Rechner rechner = Projekt.Rechner;
    AccuracyValue vdrehwinkel = drehwinkel ?? AccuracyValue.Null;
    AccuracyValue vabstand = abstand ?? AccuracyValue.Null;
    Projekt.Lst(
      $"{"Ordinate".PadLeft(Spb)} {"Abszisse".PadLeft(Spb)} {"Winkel".PadLeft(Spb)} {"Abstand".PadLeft(Spb)} {"Durch Punkt".PadLeft(Punkt.BreitePunktnummer)}");
    string winkelAbstand = $"{vdrehwinkel.ToString(rechner.Winkelgenauigkeit, Spb)} {vabstand.ToString(rechner.Laengengenauigkeit, Spb)}";
    // With a through-point, the line parameters are computed first so that UMPunkt can give that
    // point's ordinate and abscissa relative to the current A–E line.
    if (punktD != null)
    {
      rechner.UMBerechneParameter();
      Coordinate coord = rechner.UMPunkt(punktD.Koordinate);
      Projekt.Lst(
        $"{coord.Rechts.ToString(rechner.Laengengenauigkeit, Spb)} {coord.Hoch.ToString(rechner.Laengengenauigkeit, Spb)} {winkelAbstand} {punktD}");
    }
    else
    {
      // Without a point, 2 * Spb + 1 blanks fill the two coordinate columns and their separator,
      // so the angle and distance stay under their headers.
      Projekt.Lst($"{"".PadLeft(2 * Spb + 1)} {winkelAbstand}");
    }
  }

  /// <summary>
  /// Returns the intersections the Rechner finds; Execute uses only the first and logs a failure on
  /// an empty list.
  /// </summary>
  public List<Coordinate> BerechneNeuPunktKoordinate() { return Projekt.Rechner.GSBerechneSchnittpunkt(); }

  public void SaveNeuPunkt(Punkt punktN, Option option)
  {
    Rechner rechner = Projekt.Rechner;
    Projekt.Lst($"{"Ordinate".PadLeft(Spb)} {"Abszisse".PadLeft(Spb)} {"Gerade".PadLeft(Spb)}");
    Projekt.Lst(
      $"{rechner.GSAbsOrd(0, punktN.Koordinate).ToString(rechner.Laengengenauigkeit, Spb)} {"1".PadLeft(Spb)} Schnittwinkel {rechner.GSSchnittwinkel.ToString(rechner.Winkelgenauigkeit)}\n" +
      $"{rechner.GSAbsOrd(1, punktN.Koordinate).ToString(rechner.Laengengenauigkeit, Spb)} {"2".PadLeft(Spb)} {NeuPunkt(punktN, option)}");
  }

  public override void Execute()
  {
    int zeile = 0;
    LineArt lineArt = LineArt.A;
    int gerade = 0;
    // punktA and anlegeMass live across loop passes because the A line sets them and the following
    // E line uses them.
    Punkt punktA = InitPunkt;
    AccuracyValue anlegeMass = AccuracyValue.Null;

    try
    {
      Init();
      foreach (string zeileninhalt in Inhalt)
      {
        zeile++;
        // Lines starting with # are copied to the protocol as remarks and leave the state
        // unchanged.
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
              // The anlege mass is reset to Null when it is absent, so the second line does not
              // inherit the first line's value.
              anlegeMass = aPkt.Length > 1 && !IsDummyValue(aPkt[1]) ? new AccuracyValue(aPkt[1]) : AccuracyValue.Null;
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
              if (!Projekt.Punktverwaltung.TryGetValue(ePkt[0], out Punkt? punktE))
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
          case LineArt.D:
            string[] dPkt = zeileninhalt.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (dPkt.Length < 3)
            {
              SetGeradeDurchDrehAbstand(gerade);
              if (gerade++ == 0)
              {
                lineArt = LineArt.A;
                goto case LineArt.A;
              }
              lineArt = LineArt.S;
              goto case LineArt.S;
            }
            Punkt? punktD = null;
            if (!IsDummyValue(dPkt[0]) && !Projekt.Punktverwaltung.TryGetValue(dPkt[0], out punktD))
            {
              throw new MsgException($"Punkt {dPkt[0]} ist nicht vorhanden.");
            }
            AccuracyValue? winkel = IsDummyValue(dPkt[1]) ? null : new AccuracyValue(dPkt[1]);
            AccuracyValue? abstand = IsDummyValue(dPkt[2]) ? null : new AccuracyValue(dPkt[2]);
            // A protocol row is written only when at least one of point, angle or distance was
            // given; the line itself is stored in every case.
            if (punktD != null || winkel != null || abstand != null)
            {
              ProtokolliereDurchDrehAbstand(punktD, winkel, abstand);
            }
            SetGeradeDurchDrehAbstand(gerade, punktD, winkel, abstand);
            lineArt = gerade++ == 0 ? LineArt.A : LineArt.S;
            break;
          case LineArt.S:
            string[] sPkt = zeileninhalt.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (sPkt.Length > 0)
            {
              string nummer = sPkt[0];
              Option option = Option.ohne;
              if (sPkt.Length > 1)
              {
                option = GetOption(sPkt[1].ToLower());
              }
              // The state stays S, so each further S line computes and saves another intersection
              // from the same two lines.
              List<Coordinate> coordinates = BerechneNeuPunktKoordinate();
              if (coordinates.Count > 0)
              {
                SaveNeuPunkt(new Punkt(nummer, coordinates[0]), option);
              }
              else
              {
                Projekt.Lst("Schnittpunkt " + nummer + " konnte nicht berechnet werden.");
              }
            }
            else
            {
              throw new MsgException("Erwarte N-Pkt [mittel/neu].");
            }

            break;
          default:
            throw new MsgException("Erwarte maximal 7 Zeilen (AP1, EP2, [DP A W 1], AP2, EP2 [DP A W 2] SP).");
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
