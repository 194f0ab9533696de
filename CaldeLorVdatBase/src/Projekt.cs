/*
 * Ties one project path to its .vdat, .csv and .lst files. It loads and saves the points and the
 * action sequence, and appends to a listing file that may be split into pages. The constructor
 * reads precision settings from preferences, or uses defaults, and copies them into a Rechner and
 * into Punkt's static properties, so they apply to every point in the process. Open restores
 * points, actions and the listing page counters; Close writes back only what changed. NeuStart
 * clears points and listing and replays every action with the on-screen protocol muted.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CaldeLor.Lib.Base;
using CaldeLor.Lib.Interfaces;

namespace CaldeLor.Vdat.Base;

public class Projekt
{
  /// <summary>
  /// Column at which the page number in the header ends, with blanks padding between title and page
  /// text.
  /// </summary>
  public const int LstMaxZeilenlaenge = 93;

  public ILibIO LibIO { get; }
  private VdatProgInfos VdatProgInfos { get; }
  public string Projektname { get; private set; }
  public string Projektdir {  get; private set; }
  /// <summary>
  /// Projektname carries no extension, so this path has none either.
  /// </summary>
  public string Projektpath { get => System.IO.Path.Combine(Projektdir, Projektname); }
  internal Punktverwaltung Punktverwaltung { get; private set; }
  internal Aktionsfolge Aktionsfolge { get; private set; }
  public string Csvdatei {  get; private set; }
  public string Lstdatei { get; private set; }
  internal Rechner Rechner { get; private set; }
  public PreferenceManager PreferenceManager { get; private set; }
  public int PunkteCount { get => Punktverwaltung.PunkteCount; }
  public int Koordinatengenauigkeit {  get; private set; }
  public int Koordinatenspeichergenauigkeit {  get; private set; }
  public int Winkelgenauigkeit { get; private set; }
  public int Laengengenauigkeit { get; private set; }
  public int PolarLaengengenauigkeit { get; private set; }
  public int LstZeilenProSeite { get; private set; }
  public int LstLineProPageCount { get; private set; }
  /// <summary>
  /// Zero means no header has been written in this session, so the next Lst call starts with one.
  /// </summary>
  private int LstPageCount = 0;
  /// <summary>
  /// When true, Lst also passes its text to LibIO.ShowProtocol; NeuStart switches it off while
  /// replaying.
  /// </summary>
  public bool ShowLstProtocol { get; set; } = true;

  internal Projekt(ILibIO libIO, string projektpath, PreferenceManager preferenceManager, VdatProgInfos vdatProgInfos)
  {
    LibIO = libIO;
    VdatProgInfos = vdatProgInfos;
    Projektname = GetProjektName(projektpath);
    Projektdir = GetProjektDirectoryName(projektpath);
    // The limit comes from the program infos; AddPunkt enforces it only when it is above zero.
    Punktverwaltung = new(this)
    {
      MaxPunkte = VdatProgInfos.MaxPunktanzahl
    };
    Aktionsfolge = new(this, GetAktionsfolgeFileName(projektpath));
    Csvdatei = GetCsvFileName(projektpath);
    Lstdatei = GetLstFileName(projektpath);
    PreferenceManager = preferenceManager;
    Koordinatengenauigkeit = GetIntPreference("Koordinatengenauigkeit", 3);
    Koordinatenspeichergenauigkeit = GetIntPreference("Koordinatenspeichergenauigkeit", 4);
    Winkelgenauigkeit = GetIntPreference("Winkelgenauigkeit", 4);
    Laengengenauigkeit = GetIntPreference("Laengengenauigkeit", 2);
    PolarLaengengenauigkeit = GetIntPreference("PolarLaengengenauigkeit", 3);
    // Zero turns paging off: then a header is written only when LstPageCount is zero and no form
    // feeds are emitted.
    LstZeilenProSeite = GetIntPreference("LstZeilenProSeite", 0);
    Rechner = new()
    {
      Koordinatengenauigkeit = Koordinatengenauigkeit,
      Winkelgenauigkeit = Winkelgenauigkeit,
      Laengengenauigkeit = Laengengenauigkeit
    };
    // These are static, so all Punkt instances round and format with the values of the project
    // constructed last.
    Punkt.Koordinatengenauigkeit = Koordinatengenauigkeit;
    Punkt.Koordinatenspeichergenauigkeit = Koordinatenspeichergenauigkeit;
  }

  /// <summary>
  /// A missing preference silently yields the default; a present but unparsable one is reported
  /// with its raw value.
  /// </summary>
  private int GetIntPreference(string preferencename, int defaultValue)
  {
    int result = defaultValue;
    if (PreferenceManager.TryGetPreference(preferencename, out Preference pref) && !pref.GetAsInt(ref result))
    {
      LibIO.ShowMessage($"Ungültiger Wert für {preferencename} = {pref.Value}");
    }
    return result;
  }

  /// <summary>
  /// Same pattern as GetIntPreference for string preferences.
  /// </summary>
  private string GetStringPreference(string preferencename, string defaultValue)
  {
    string result = defaultValue;
    if (PreferenceManager.TryGetPreference(preferencename, out Preference pref) && !pref.GetAsString(ref result))
    {
      LibIO.ShowMessage($"Ungültiger Wert für {preferencename} = {pref.Value}");
    }
    return result;
  }

  public static string GetProjektName(string projektpath)
  {
    return System.IO.Path.GetFileNameWithoutExtension(projektpath);
  }

  public static string GetProjektDirectoryName(string projektpath)
  {
    // A bare file name has an empty directory, so the derived file paths become relative to the
    // working directory.
    return System.IO.Path.GetDirectoryName(projektpath) ?? string.Empty;
  }

  /// <summary>
  /// The extension is replaced, e.g. "daten/bau.x" gives "daten/bau.vdat"; the .csv and .lst
  /// helpers follow the same rule.
  /// </summary>
  public static string GetAktionsfolgeFileName(string projektpath)
  {
    return System.IO.Path.Combine(GetProjektDirectoryName(projektpath), GetProjektName(projektpath) + ".vdat");
  }

  public static string GetCsvFileName(string projektpath)
  {
    return System.IO.Path.Combine(GetProjektDirectoryName(projektpath), GetProjektName(projektpath) + ".csv");
  }

  public static string GetLstFileName( string projektpath)
  {
    return System.IO.Path.Combine(GetProjektDirectoryName(projektpath), GetProjektName(projektpath) + ".lst");
  }

  /// <summary>
  /// File.Delete ignores files that do not exist, so a project with only some of its files can
  /// still be removed.
  /// </summary>
  public static void DeleteProject(string projektpath)
  {
    System.IO.File.Delete(GetAktionsfolgeFileName(projektpath));
    System.IO.File.Delete(GetCsvFileName(projektpath));
    System.IO.File.Delete(GetLstFileName(projektpath));
  }

  public void Open()
  {
    // A new directory has no files to load, and the counters keep their initial zeros, so the
    // first Lst call writes a header. An empty Projektdir is the existing working directory.
    if (Projektdir != string.Empty && !System.IO.Directory.Exists(Projektdir))
    {
      System.IO.Directory.CreateDirectory(Projektdir);
    }
    else
    {
      if (System.IO.File.Exists(Csvdatei))
      {
        Punktverwaltung.LoadCsv(Csvdatei);
      }
      if (System.IO.File.Exists(Aktionsfolge.Aktionsdateiname))
      {
        Aktionsfolge.Load();
      }
      // Recomputes the page counters from the listing already on disk, so new lines continue its
      // paging.
      LstReset();
    }
  }

  public void Close()
  {
    if (Punktverwaltung.HasChanged)
    {
      // Same path as Csvdatei; SaveCsv deletes that file when no points remain.
      Punktverwaltung.SaveCsv(Path.Combine(Projektdir, Projektname + ".csv"));
    }
    if (Aktionsfolge.HasChanged)
    {
      Aktionsfolge.Save();
    }
  }

  /// <summary>
  /// Counts lines since the last form-feed line. Example: 3 header lines plus 10 text lines, a
  /// form-feed line, then 5 lines gives LstPageCount 2 and LstLineProPageCount 5. With paging off
  /// both become zero, so the next Lst call appends a fresh header even to an existing file.
  /// </summary>
  private void LstReset()
  {
    if (LstZeilenProSeite > 0 && System.IO.File.Exists(Lstdatei))
    {
      LstLineProPageCount = 0;
      LstPageCount = 1;
      foreach (var line in System.IO.File.ReadLines(Lstdatei))
      {
        if (line.Contains('\f')) // See https://www.ascii-code.com/ character 12
        {
          LstPageCount++;
          LstLineProPageCount = 0;
        }
        else LstLineProPageCount++;
      }
    }
    else
    {
      LstLineProPageCount = LstPageCount = 0;
    }
  }

  /// <summary>
  /// Splits at '\n' and writes each piece as its own line, so a trailing '\n' adds an empty line.
  /// The file is opened in append mode once per line.
  /// </summary>
  public void Lst(string lineWithLineFeed)
  {
    void LstOneLine(string line)
    {
      using (StreamWriter sw = File.AppendText(Lstdatei))
      {
        // Example with 60 lines per page: the header sets the counter to 3, 57 text lines bring it
        // to 60, and the next line first emits a form feed and the header for page 2.
        if (LstPageCount == 0 ||
            LstZeilenProSeite > 0 && LstLineProPageCount % LstZeilenProSeite == 0)
        {
          // Post-increment: the form feed separates pages and is never written before the first
          // header.
          if (LstPageCount++ > 0)
          {
            sw.WriteLine('\f');
          }
          var headerTitel = $"{VdatProgInfos.Titel}, {DateTime.Now:d}, {Projektname}";
          var headerPage = LstZeilenProSeite > 0 ? $"Seite {LstPageCount}" : string.Empty;
          // Negative when the title is long; clamped to zero so the page text follows directly.
          var blanks = LstMaxZeilenlaenge - headerTitel.Length - headerPage.Length;
          sw.WriteLine(headerTitel + "".PadRight(blanks < 0 ? 0 : blanks) + headerPage);
          sw.WriteLine(VdatProgInfos.LizensiertFuer);
          sw.WriteLine();
          // The three header lines count toward the page length.
          LstLineProPageCount = 3;
        }
        sw.WriteLine(line);
        LstLineProPageCount++;
      }
    }

    // zuerst versuchen anzeigen
    // erfolgt am Anfang, um die Meldung am Ende der Berechnung zu haben
    if (ShowLstProtocol) LibIO.ShowProtocol( lineWithLineFeed);
    var lines = lineWithLineFeed.Split('\n');
    foreach (var line in lines)
    {
      LstOneLine(line);
    }
  }

  /// <summary>
  /// Forces the next Lst line onto a new page; with paging off the condition in Lst is
  /// short-circuited and this has no effect.
  /// </summary>
  public void LstNeueSeite()
  {
    LstLineProPageCount = LstZeilenProSeite;
  }

  /// <summary>
  /// Starts a new page when fewer than rest lines remain. Example with 60 lines and rest 5:
  /// positions 56 to 59 exceed 55 and trigger it.
  /// </summary>
  public void LstCheckSchusterjunge(int rest = 5)
  {
    if (LstZeilenProSeite > 0 &&
        LstLineProPageCount % LstZeilenProSeite > LstZeilenProSeite - rest)
    {
      LstNeueSeite();
    }
  }

  /// <summary>
  /// Rebuilds the results from scratch: points, csv and listing are cleared, unsaved actions are
  /// saved or externally changed ones reloaded, then every action runs in order. A RechnerException
  /// is logged and the loop goes on; other exceptions leave the loop, and finally restores
  /// ShowLstProtocol.
  /// </summary>
  public void NeuStart()
  {
    var oldValue = ShowLstProtocol;
    ShowLstProtocol = false;
    try
    {
      Punktverwaltung.ClearPunkte();
      System.IO.File.Delete(Csvdatei);
      System.IO.File.Delete(Lstdatei);
      // The listing file was just deleted, so the counters drop to zero and the first replayed
      // line writes a header.
      LstReset();
      DefaultAktion.Reset();
      if (Aktionsfolge.HasChanged)
      {
        Aktionsfolge.Save();
      }
      else if (Aktionsfolge.IsExternChanged(true))
      {
        Aktionsfolge.ClearAktionen();
        Aktionsfolge.Load();
      }
      foreach (DefaultAktion aktion in Aktionsfolge.EnumAktionen())
      {
        try
        {
          aktion.Execute();
        }
        catch (RechnerException ex)
        {
          Lst("Aktion abgebrochen: " + ex.Message);
        }
      }
    }
    finally
    {
      ShowLstProtocol = oldValue;
    }
  }

  /// <summary>
  /// Returns an empty string when no listing exists yet.
  /// </summary>
  public async Task<string> ReadAllLstAsync()
  {
    string result = string.Empty;
    var filename = Lstdatei;
    if (File.Exists(filename))
    {
      result = await File.ReadAllTextAsync(filename);
    }
    return result;
  }

  public async Task<string> ReadAllAktionenAsync()
  {
    // Saves pending changes first so the returned text matches the actions in memory.
    if (Aktionsfolge.HasChanged)
    {
      Aktionsfolge.Save();
    }
    string result = string.Empty;
    var filename = Aktionsfolge.Aktionsdateiname;
    if (File.Exists(filename))
    {
      result = await File.ReadAllTextAsync(filename);
    }
    return result;
  }

  /// <summary>
  /// Backs up the action file before overwriting it; the in-memory Aktionsfolge is not reloaded
  /// here.
  /// </summary>
  public async Task WriteAllAktionenAsync(string filecontent)
  {
    Aktionsfolge.CreateBackup();
    await File.WriteAllTextAsync(Aktionsfolge.Aktionsdateiname, filecontent, Encoding.UTF8);
  }
}
