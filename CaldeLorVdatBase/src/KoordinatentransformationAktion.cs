/*
 * Runs a coordinate transformation from text input lines and writes the protocol through
 * Projekt.Lst. Execute first reads pairs of points known in both the old and the new system and
 * hands them to the Rechner. Next comes one line with the parameter count, which computes the
 * transformation. Any number of lines follow, each transforming an old point and saving it under a
 * new number. PNrANs records the numbers of each pair in the same order as the Rechner, so that
 * residuals can be labeled. Init must run first so that both the Rechner's pairs and PNrANs start
 * empty.
 */
using CaldeLor.Lib.Base;
using CaldeLor.Lib.TechMath;

namespace CaldeLor.Vdat.Base;

public class KoordinatentransformationAktion : BerechnungsAktion
{
  private enum LineArt
  {
    AN,
    P,
    ANO
  }

  /// <summary>
  /// Numbers of the old and new point of one identical pair, kept only to label residuals.
  /// </summary>
  private class PNrAN(string a, string n)
  {
    public string A { get; } = a;
    public string N { get; } = n;
  }

  /// <summary>
  /// Set by BerechneParameter so that SaveNeuPunkt writes the Alt/Neu header once, before the first
  /// transformed point.
  /// </summary>
  private bool Ueberschrift;

  /// <summary>
  /// Entry i matches the i-th pair added to the Rechner, which the Zip in BerechneParameter relies
  /// on.
  /// </summary>
  private readonly List<PNrAN> PNrANs = [];

  public KoordinatentransformationAktion(Projekt projekt) : base(projekt) { }

  public override void Init()
  {
    base.Init();
    Projekt.Rechner.KTInit();
    // Clearing here together with KTInit keeps both lists in step when Execute runs again.
    PNrANs.Clear();
  }

  public void AddInhalt(string nummerAlt, string nummerNeu, Option option = Option.ohne)
  {
    string inhalt = nummerAlt.PadLeft(Punkt.BreitePunktnummer) + " " + nummerNeu.PadLeft(Punkt.BreitePunktnummer);
    if (option != Option.ohne)
    {
      inhalt += $" {option}";
    }
    Inhalt.AddLast(inhalt);
  }

  public void AddInhalt(int parameter)
  {
    Inhalt.AddLast(parameter.ToString());
  }

  private void ProtokolliereAltNeuPunkteUeberschrift() { Projekt.Lst($"{"Alt".PadLeft(Punkt.BreitePunktnummer)} {" ".PadLeft(2 * Punkt.BreiteKoordinate)}  {"Neu".PadLeft(Punkt.BreitePunktnummer)}"); }

  public void AddIdentischePunkte(Punkt punktA, Punkt punktN)
  {
    Rechner rechner = Projekt.Rechner;
    // The header is printed only before the first pair is added.
    if (rechner.KTCountIdentPunkte == 0)
    {
      ProtokolliereAltNeuPunkteUeberschrift();
    }
    rechner.KTAddIdentPunkte(punktA.Koordinate, punktN.Koordinate);
    PNrANs.Add(new PNrAN(punktA.Nummer, punktN.Nummer));
    Projekt.Lst($"{punktA} {punktN}");
  }

  public void BerechneParameter(int parameter)
  {
    Ueberschrift = true;
    Rechner rechner = Projekt.Rechner;
    rechner.KTBerechneParameter(parameter);
    Projekt.Lst($"{rechner.KTParameter } Parameter O {rechner.O.ToString(rechner.Wirkstellen)} A {rechner.A.ToString(rechner.Wirkstellen)} Maßstab {rechner.Massstab.ToString(rechner.Wirkstellen)} Verdrehung {rechner.KTVerdrehung.ToString(rechner.Winkelgenauigkeit, Spb)}");
    // Residuals and mean errors are listed only when there are more than two pairs.
    if (rechner.KTCountIdentPunkte > 2)
    {
      Projekt.Lst("Restklaffungen");
      Projekt.Lst($"{"Alt".PadLeft(Punkt.BreitePunktnummer)} {"Neu".PadLeft(Punkt.BreitePunktnummer)} {"Rechts".PadLeft(Spb)} {"Hoch".PadLeft(Spb)}");
      // Zip pairs each residual with the point numbers at the same index and stops at the end of
      // the shorter sequence.
      foreach (var (koord, pw) in rechner.KTRestklaffungen().Zip(PNrANs, Tuple.Create))
      {
        Projekt.Lst($"{pw.A.PadLeft(Punkt.BreitePunktnummer)} {pw.N.PadLeft(Punkt.BreitePunktnummer)} {koord.Rechts.ToString(rechner.Koordinatengenauigkeit, Spb)} {koord.Hoch.ToString(rechner.Koordinatengenauigkeit, Spb)}");
      }
      Projekt.Lst("Mittlerer Koordinatenfehler " + rechner.KTMiKooFehler.ToString(rechner.Koordinatengenauigkeit, Spb) + " Mittlerer Längenfehler " + rechner.KTMiLaeFehler.ToString(rechner.Koordinatengenauigkeit, Spb));
    }
  }

  public Coordinate BerechneNeuPunktKoordinate(Coordinate cA) { return Projekt.Rechner.KTTransformiere(cA); }

  public void SaveNeuPunkt(Punkt punktA, Punkt punktN, Option option)
  {
    if (Ueberschrift)
    {
      Ueberschrift = false;
      ProtokolliereAltNeuPunkteUeberschrift();
    }
    Projekt.Lst($"{punktA} {NeuPunkt(punktN, option)}");
  }

  public override void Execute()
  {
    int zeile = 0;
    LineArt lineArt = LineArt.AN;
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
          case LineArt.AN:
            string[] anPkt = zeileninhalt.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
            // A line with at least two tokens is another pair. Anything shorter ends the pair
            // list, and goto parses the same text again as the parameter line, e.g. "4" after the
            // last pair. An empty line at this point therefore fails with the parameter message.
            if (anPkt.Length > 1)
            {
              if (!Projekt.Punktverwaltung.TryGetValue(anPkt[0], out Punkt? punktA))
              {
                throw new MsgException("Punkt " + anPkt[0] + " ist nicht vorhanden.");
              }
              if (!Projekt.Punktverwaltung.TryGetValue(anPkt[1], out Punkt? punktN))
              {
                throw new MsgException("Punkt " + anPkt[1] + " ist nicht vorhanden.");
              }
              AddIdentischePunkte(punktA, punktN);
              continue;
            }
            else
            {
              lineArt = LineArt.P;
            }
            goto case LineArt.P;
          case LineArt.P:
            string[] paramPkt = zeileninhalt.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
            // Only a leading integer is checked; its value is passed to KTBerechneParameter
            // unchanged.
            if (paramPkt.Length > 0 && int.TryParse(paramPkt[0], out int parameter))
            {
              lineArt++;
            }
            else
            {
              throw new MsgException("Erwarte Parameter (3 oder 4).");
            }
            BerechneParameter(parameter);
            break;
          case LineArt.ANO:
            string[] anoPkt = zeileninhalt.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (anoPkt.Length > 1)
            {
              if (!Projekt.Punktverwaltung.TryGetValue(anoPkt[0], out Punkt? punktA))
              {
                throw new MsgException("Punkt " + anoPkt[0] + " ist nicht vorhanden.");
              }
              string nummer = anoPkt[1];
              Option option = Option.ohne;
              if (anoPkt.Length > 2)
              {
                option = GetOption(anoPkt[2].ToLower());
              }
              // The old point is transformed with the parameters from the P line. The state stays
              // ANO, so each following line saves one more point.
              SaveNeuPunkt(punktA, new Punkt(nummer, BerechneNeuPunktKoordinate(punktA.Koordinate)), option);
            }
            else
            {
              throw new MsgException("Erwarte A-Pkt N-Pkt [mittel/neu].");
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
