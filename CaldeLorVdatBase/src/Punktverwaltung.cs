/*
 * Holds the project's points in a SortedSet ordered by Punkt.CompareTo, so the number identifies a
 * point and duplicate numbers are rejected. Points are copied when added and when looked up.
 * HasChanged tells Projekt.Close whether to rewrite the csv. LoadCsv and SaveCsv use a semicolon
 * file with a fixed header line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CaldeLor.Lib.Base;
using CaldeLor.Lib.TechMath;

namespace CaldeLor.Vdat.Base;

public class Punktverwaltung
{
  private const string CsvHeader = "PktNr;Rechts;Hoch;ErstNr";
  private Projekt Projekt { get; }
  private SortedSet<Punkt> Punkte { get; set; }
  public bool HasChanged { get; private set; }
  /// <summary>
  /// Zero means unlimited.
  /// </summary>
  public int MaxPunkte { get; set; } = 0;
  public int PunkteCount { get => Punkte.Count; }
  /// <summary>
  /// Highest ErstellungsNummer added so far; RemovePunkt does not lower it, only ClearPunkte resets
  /// it.
  /// </summary>
  public int MaxErstellungsNummer { get; private set; }

  public Punktverwaltung(Projekt projekt)
  {
    Projekt = projekt;
    Punkte = new SortedSet<Punkt>();
  }

  /// <summary>
  /// Limit check runs before the duplicate test. Example with MaxPunkte 100 and 96 points: count is
  /// 97, 97 + 5 exceeds 100, so "3 Punkte frei" is shown; at 100 points the next add throws.
  /// </summary>
  public bool AddPunkt(Punkt p)
  {
    if (MaxPunkte > 0)
    {
      var count = Punkte.Count + 1;
      if (count > MaxPunkte)
      {
        throw new MsgException($"Maximal Punktanzahl ({MaxPunkte}) erreicht.");
      }
      else if (count + 5 > MaxPunkte)
      {
        Projekt.LibIO.ShowMessage($"{MaxPunkte - count} Punkte frei.");
      }
    }
    // Returns false and keeps the existing point when the number is already present.
    bool result = Punkte.Add(new Punkt(p));
    if (result)
    {
      HasChanged = true;
      MaxErstellungsNummer = Math.Max(MaxErstellungsNummer, p.ErstellungsNummer);
    }
    return result;
  }

  public bool RemovePunkt(Punkt p)
  {
    var result = Punkte.Remove(p);
    if (result) HasChanged = true;
    return result;
  }

  /// <summary>
  /// Fails when the new number is taken or the old one is missing; removing first keeps the count
  /// unchanged for AddPunkt's limit check.
  /// </summary>
  public bool RenamePunkt(Punkt renPunkt, Punkt newPunkt)
  {
    var result = false;
    if (!Punkte.Contains(newPunkt))
    {
      if (result = TryGetValue(renPunkt, out Punkt foundPunkt))
      {
        RemovePunkt(foundPunkt);
        AddPunkt(newPunkt);
        HasChanged = true;
      }
    }
    return result;
  }

  public bool TryGetValue(Punkt p, out Punkt foundPunkt)
  {
    return TryGetValue(p.Nummer, out foundPunkt);
  }

  /// <summary>
  /// Returns a copy of the stored point, or, when not found, the bare key carrying only the number.
  /// </summary>
  public bool TryGetValue(string punktnummer, out Punkt foundPunkt)
  {
    // falls die punktnummer nicht gefunden wird
    // wird punkt zurückgegeben
    Punkt key = new(punktnummer);
    Punkt? punkt;
    var result = Punkte.TryGetValue(key, out punkt);
    foundPunkt = punkt is null ? key : new Punkt(punkt);
    return result;
  }

  public IEnumerable<Punkt> EnumPunkte()
  {
    // Yields the stored instances in number order, not copies.
    foreach (var p in Punkte) yield return p;
  }

  public void ClearPunkte()
  {
    if (Punkte.Count > 0)
    {
      HasChanged = true;
      Punkte.Clear();
      MaxErstellungsNummer = 0;
    }
  }

  /// <summary>
  /// Points with ErstellungsNummer zero or below get an empty fourth column. An empty set deletes
  /// the file. Returns true in every case.
  /// </summary>
  public bool SaveCsv(string filename)
  {
    if (Punkte.Count > 0)
    {
      using (StreamWriter sw = File.CreateText(filename))
      {
        sw.WriteLine(CsvHeader);
        foreach (Punkt p in Punkte)
        {
          var erstellungsnummer = p.ErstellungsNummer <= 0 ? string.Empty : $"{p.ErstellungsNummer}";
          sw.WriteLine($"{p.Nummer};{p.Koordinate.Rechts};{p.Koordinate.Hoch};{erstellungsnummer}");
        }
        sw.Close();
      }
    }
    else if (File.Exists(filename))
    {
      File.Delete(filename);
    }
    return true;
  }

  /// <summary>
  /// The header check applies only when the first physical line is non-empty; a wrong header aborts
  /// before any point is read. Duplicates, short lines and failed points are reported per line, and
  /// loading continues. HasChanged is restored afterwards, so loading does not count as a change.
  /// </summary>
  public bool LoadCsv(string filename)
  {
    var success = false;
    var lineno = 0;
    var oldChanged = HasChanged;
    if (File.Exists(filename))
    {
      foreach (string line in System.IO.File.ReadLines(filename, Encoding.UTF8))
      {
        lineno++;
        if (!string.IsNullOrEmpty(line))
        {
          if (lineno == 1)
          {
            if (!line.Equals(CsvHeader, StringComparison.CurrentCultureIgnoreCase))
            {
              Projekt.LibIO.ShowMessage($"Header '{CsvHeader}' fehlt in {filename}.");
              return false;
            }
            else
            {
              continue;
            }
          }
          var spalten = line.Split(';');
          if (spalten.Length >= 3)
          {
            try
            {
              Punkt point = new(spalten[0], spalten[1], spalten[2]);
              if (!Punkte.Contains(point))
              {
                if (spalten.Length >= 4 && int.TryParse(spalten[3], out var erstellungsnummer))
                {
                  point.ErstellungsNummer = erstellungsnummer;
                }
                // AddPunkt raises MaxErstellungsNummer only once the point is stored, so a point
                // over the limit does not count.
                AddPunkt(point);
              }
              else
              {
                Projekt.LibIO.ShowMessage($"{filename}, Zeile {lineno}: Punkt doppelt in '{line}'.");
              }
            }
            catch (Exception ex)
            {
              // Also catches the MsgException that AddPunkt throws once the point limit is
              // reached.
              Projekt.LibIO.ShowMessage($"{filename}, Zeile {lineno}: Ungültiger Punkt in '{line}'.", ex);
            }
          }
          else
          {
            Projekt.LibIO.ShowMessage($"{filename}, Zeile {lineno}: Erwarte '{CsvHeader}' Spalten in '{line}'.");
          }
        }
      }
      success = true;
      HasChanged = oldChanged;
    }
    else
    {
      Projekt.LibIO.ShowMessage( filename + " ist nicht vorhanden.");
    }
    return success;
  }
}
