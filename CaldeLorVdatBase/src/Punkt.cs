/*
 * A numbered point whose coordinate is rounded to the static storage precision on each assignment.
 * The static precision and width settings are shared by all points and set by Projekt. Comparison
 * right-aligns point numbers before comparing them, and Punktverwaltung's SortedSet uses this
 * ordering to identify points by number alone.
 */
using System;
using CaldeLor.Lib.TechMath;

namespace CaldeLor.Vdat.Base;

public class Punkt : IComparable<Punkt>
{
  public string Nummer { get; private set; }
  private Coordinate _Koordinate;
  public Coordinate Koordinate
  {
    get => _Koordinate;
    private set
    {
      // jeder Punkt kann mit unterschiedlicher Genauigkeit berechnet worden sein
      // deshalb wird jeder Punkt mit der aktuellen Speichergenauigkeit ausgelesen
      _Koordinate = Coordinate.Round(value, Koordinatenspeichergenauigkeit);
    }
  }
  public int ErstellungsNummer { get; set; }
  /// <summary>
  /// A 15-character number yields its first 9 characters, a 14-character one its first 8, any other
  /// length an empty string.
  /// </summary>
  public string Nummerierungsbezirk => Nummer.Length == 15 ? Nummer.Substring(0, 9) : Nummer.Length == 14 ? Nummer.Substring(0, 8) : string.Empty;
  public static int Koordinatengenauigkeit { get; set; } = 3;
  /// <summary>
  /// Copied from Koordinatengenauigkeit once at type initialisation; later changes to either do not
  /// affect the other.
  /// </summary>
  public static int Koordinatenspeichergenauigkeit { get; set; } = Koordinatengenauigkeit;
  public static int BreitePunktnummer { get; set; } = 15;
  public static int BreiteKoordinate { get; set; } = 12;

  public Punkt(Punkt p)
  {
    Nummer = p.Nummer;
    Koordinate = p.Koordinate;
    ErstellungsNummer = p.ErstellungsNummer;
  }

  /// <summary>
  /// Leaves Koordinate unset; Punktverwaltung uses such points as lookup keys by number.
  /// </summary>
  public Punkt(string nummer = "")
  {
    Nummer = nummer;
  }

  public Punkt(string nummer, string r, string h)
  {
    Nummer = nummer;
    Koordinate = new Coordinate(new AccuracyValue(r), new AccuracyValue(h));
  }

  /// <summary>
  /// The values are rounded here and again by the setter, with accuracy 0.
  /// </summary>
  public Punkt(string nummer, double r, double h)
  {
    Nummer = nummer;
    Koordinate = new Coordinate(new AccuracyValue(Math.Round(r, Koordinatenspeichergenauigkeit), 0f), new AccuracyValue(Math.Round(h, Koordinatenspeichergenauigkeit), 0f));
  }

  public Punkt(string nummer, AccuracyValue rechts, AccuracyValue hoch)
  {
    Nummer = nummer;
    Koordinate = new Coordinate(AccuracyValue.Round(rechts, Koordinatenspeichergenauigkeit), AccuracyValue.Round(hoch, Koordinatenspeichergenauigkeit));
  }

  public Punkt(string nummer, Coordinate koordinate)
  {
    Nummer = nummer;
    Koordinate = Coordinate.Round(koordinate, Koordinatenspeichergenauigkeit);
  }

  public override string ToString()
  {
    return Nummer.PadLeft(BreitePunktnummer) + " " + Koordinate.ToString(Koordinatengenauigkeit, BreiteKoordinate);
  }

  public string ToString(int koordinatengenauigkeit)
  {
    return Nummer.PadLeft(BreitePunktnummer) + " " + Koordinate.ToString(koordinatengenauigkeit, BreiteKoordinate);
  }

  public string ToString(int koordinatengenauigkeit, int breitePunktnummer, int breiteKoordinate)
  {
    return Nummer.PadLeft(breitePunktnummer) + " " + Koordinate.ToString(koordinatengenauigkeit, breiteKoordinate);
  }

  // IComparable
  public int CompareTo(Punkt? p)
  {
    // A null point sorts before any point.
    if (p == null)
      return 1;
    var thislen = Nummer.Length;
    var pLen = p.Nummer.Length;
    if (thislen < pLen)
    {
      // The shorter number is padded on the left, so "7" is compared as " 7" against "12" and
      // sorts before it.
      return this.Nummer.PadLeft(pLen).CompareTo(p.Nummer);
    }
    else if (thislen > pLen)
    {
      return this.Nummer.CompareTo(p.Nummer.PadLeft(thislen));
    }
    else
    {
      return this.Nummer.CompareTo(p.Nummer);
    }
  }

  /// <summary>
  /// Equality by number only; coordinates are ignored, and object.Equals is not overridden.
  /// </summary>
  public bool Equals(Punkt? p)
  {
    return CompareTo(p) == 0;
  }
}
