/*
 * Runs each menu job of GuiHelper once on a fresh temporary project and checks the console output
 * and the project's .csv, .lst and .vdat files. Prompts are answered from TestIO's queue, so the
 * answers must follow each job's prompt order exactly. Each test builds its points with
 * FestpunkteAsync (1 at 1000/2000, 12 at 1100/2000) or FestpunkteUndN1Async (adding N1), so every
 * expected coordinate below can be traced by hand from those three points. HauptmenueJobTests
 * covers project handling and EinstellungenJobTests covers settings in the same way.
 */
using Xunit;

namespace CaldeLor.Vdat.Tests;

/// <summary>
/// Ein Test je Aufgabe aus den Menüs, über GuiHelper wie VdatTGui ihn aufruft.
/// </summary>
public class JobTests : VdatTestBasis
{
    [Fact]
    public async Task EingabeVonFestpunkten()
    {
        await FestpunkteAsync();
        // The point file is read only after CloseProject, as in Neustart below.
        Gui.CloseProject();

        // A header line comes first, then one row per point: number, easting, northing and the
        // number of the job that created it, here job 1 for both fixed points.
        Assert.Equal("PktNr;Rechts;Hoch;ErstNr\n1;1000;2000;1\n12;1100;2000;1\n", Datei(".csv").ReplaceLineEndings("\n"));
        var lst = Datei(".lst");
        Assert.Contains("Probierversion", lst);
        // The job heading is padded with dots up to its running job number, Nr. 1 for the first
        // job of the project.
        Assert.Matches(@"EingabeVonFestpunkten\.+Nr\. +1", lst);
        Assert.Contains("              1     1000.000     2000.000", lst);
        Assert.Contains("             12     1100.000     2000.000", lst);
        // The action file records the job under its @ name, so a restart can replay it.
        Assert.Contains("@EingabeVonFestpunkten", Datei(".vdat"));
    }

    [Fact]
    public async Task Kleinpunktberechnung()
    {
        await FestpunkteUndN1Async();

        // The measured length 100 equals the computed 1-12 distance, so F is 0.00; D 0.16 is the
        // default limit for that length, as the EinstellungenJobTests checks also show.
        Assert.Contains("Endmaß (gem)        100.00 F     0.00 D     0.16", IO.Ausgabe.ToString());
        // N1 lies 50 along 1-12 and 10 to its side. On the line from 1000/2000 to 1100/2000 that
        // gives 1050 and 2000 - 10 = 1990, so a positive offset lowers the northing here.
        Assert.Contains("   10.00    50.00                       N1     1050.000     1990.000", Datei(".lst"));
    }

    [Fact]
    public async Task Flaechenberechnung()
    {
        await FestpunkteUndN1Async();
        // Nach N1 endet die Eingabe: der automatische Flächenschluss gibt die Fläche aus.
        IO.Antworte("", "1", "12", null, "", "N1", null, "", "");
        await Gui.FlaechenberechnungAsync();

        Assert.Contains("Automatischer Flächenschluss.", IO.Ausgabe.ToString());
        // Triangle 1, 12, N1 has base 100 and height 10, so its area is 100 * 10 / 2 = 500.00.
        Assert.Contains("Fläche:   500.00 DF     4.62", Datei(".lst"));
    }

    [Fact]
    public async Task Geradenschnitt()
    {
        await FestpunkteUndN1Async();
        // The first line runs through 1 and 12, the second through N1 and 1. Both contain point 1,
        // so _s lands on 1000/2000.
        IO.Antworte("", "1", "", "12", null, "", "", "", "N1", "", "1", null, "", "", "", "_s");
        await Gui.GeradenschnittAsync();

        Assert.Contains("_s     1000.000     2000.000", Datei(".lst"));
    }

    [Fact]
    public async Task UmformungAufMessungslinie()
    {
        await FestpunkteUndN1Async();
        IO.Antworte("", "1", "", "12", null, "N1", "");
        await Gui.UmformungAufMessungslinieAsync();

        // The listing shows the same 10.00 and 50.00 that Kleinpunktberechnung used to build N1,
        // so this conversion inverts that job.
        Assert.Matches(@"10\.00 +50\.00 +N1", Datei(".lst"));
    }

    [Fact]
    public async Task Koordinatentransformation()
    {
        await FestpunkteUndN1Async();
        // Point 1 is matched to 12 and 12 to 1, which is a half turn about their midpoint
        // 1050/2000 at unchanged scale. The turn prints as 200.0000, i.e. gon, and it maps N1 at
        // 1050/1990 to 1050/2010.
        IO.Antworte("", "1", "12", "12", "1", "", null, "N1", "_k", "");
        await Gui.KoordinatentransformationAsync();

        var lst = Datei(".lst");
        Assert.Contains("Verdrehung 200.0000", lst);
        Assert.Contains("_k     1050.000     2010.000", lst);
    }

    [Fact]
    public async Task Polaraufnahme()
    {
        await FestpunkteAsync();
        // The station is 1, sighting 12 at reading 0, which is east. A reading of 100 gon turns a
        // quarter clockwise to south, so distance 50 gives 1000/1950.
        IO.Antworte("", "1", "12", "0", "", "", "_p", "100", "50", "", "");
        await Gui.PolaraufnahmeAsync();

        Assert.Contains("_p     1000.000     1950.000", Datei(".lst"));
    }

    [Fact]
    public async Task Polarabsteckung()
    {
        await FestpunkteUndN1Async();
        IO.Antworte("", "1", "12", "0", "", "", "N1", "");
        await Gui.PolarabsteckungAsync();

        var lst = Datei(".lst");
        // N1 is 50 east and 10 south of 1. Its distance is sqrt(50² + 10²) = 50.990, its angle
        // from the line to 12 is 12.5666 gon, and adding the 100 gon bearing of 1-12 gives
        // 112.5666.
        Assert.Contains("12.5666", lst);
        Assert.Contains("50.990", lst);
        Assert.Contains("112.5666", lst);
    }

    [Fact]
    public async Task Bogenschlag()
    {
        await FestpunkteAsync();
        // Both radii are 70.7107, about 50·√2, so the arcs about 1 and 12 cross at 1050/2050 and
        // at 1050/1950; the listing holds 1050/1950.
        IO.Antworte("", "1", "", "12", null, "_b", "70.7107", "70.7107", "Ja", "");
        await Gui.BogenschlagAsync();

        Assert.Contains("_b     1050.000     1950.000", Datei(".lst"));
    }

    [Fact]
    public async Task SchnittKreisGerade()
    {
        await FestpunkteUndN1Async();
        IO.Antworte("", "1", "", "12", null, "N1", "20", "_k1", "_k2");
        await Gui.SchnittKreisGeradeAsync();

        var lst = Datei(".lst");
        Assert.Contains("_k1     1032.679     2000.000", lst);
        Assert.Contains("_k2     1067.321     2000.000", lst);
    }

    [Fact]
    public async Task Polygonzug()
    {
        await FestpunkteAsync();
        // The traverse starts on 1 with backsight 12 (bearing 100 gon). Each angle of 300 is added
        // to the back bearing: 100 + 300 = 400 gives north, then 200 + 300 = 500 gives east, then
        // 300 + 300 = 600 gives south. With legs of 100 the traverse ends exactly on 12, and the
        // closing sight to 1 at 300 also fits, so W, L and Q are all zero.
        IO.Antworte("", "12", "1", "_t1", "300", "100", "_t2", "300", "100", "12", "300", "100", "4", "1", "300", "");
        await Gui.PolygonzugAsync();

        var lst = Datei(".lst");
        Assert.Contains("_t1     1000.000     2100.000", lst);
        Assert.Contains("_t2     1100.000     2100.000", lst);
        Assert.Matches(@"W +0\.0000 .* L +0\.000 .* Q +0\.000 ", lst);
        // The count stays at the two fixed points, even though the listing contains _t1 and _t2.
        Assert.Equal(2, Gui.CurrentProjekt.PunkteCount);
    }

    [Fact]
    public async Task FreieStationierung()
    {
        await FestpunkteUndN1Async();
        // The unknown station sees 1 at 250 gon and 12 at 150 gon, each 70.7107 away, which fits
        // only 1050/2050. _f at reading 0 and distance 10 then lies at 1050/2060, and N1, straight
        // south, is listed at 200.0000 and 60.000.
        IO.Antworte("", "1", "250", "70.7107", "", "12", "150", "70.7107", "", "", null, "_s",
            "_f", "0", "10", "", "N1", "", "");
        await Gui.FreieStationierungAsync();

        var lst = Datei(".lst");
        Assert.Contains("_s     1050.000     2050.000", lst);
        Assert.Contains("_f     1050.000     2060.000", lst);
        Assert.Contains("200.0000", lst);
        Assert.Contains("60.000", lst);
    }

    [Fact]
    public async Task Rueckwaertsschnitt()
    {
        await FestpunkteUndN1Async();
        // Only directions are given: 1 at 250, 12 at 150 and N1 at 200 gon. These again fix _r at
        // 1050/2050.
        IO.Antworte("", "1", "250", "12", "150", "N1", "200", "_r");
        await Gui.RueckwaertsschnittAsync();

        Assert.Contains("_r     1050.000     2050.000", Datei(".lst"));
    }

    [Fact]
    public async Task Vorwaertsschnitt()
    {
        await FestpunkteAsync();
        // From 1 the bearing to 12 is 100, and reading 50 gives 150. From 12 the bearing to 1 is
        // 300, and reading 350 gives 250. The two rays meet at 1050/1950.
        IO.Antworte("", "1", "12", "0", "12", "1", "0", "_v", "50", "350", "");
        await Gui.VorwaertsschnittAsync();

        Assert.Contains("_v     1050.000     1950.000", Datei(".lst"));
    }

    [Fact]
    public async Task Neustart()
    {
        await FestpunkteUndN1Async();
        // With the point file gone, the restart must rebuild every point, N1 included, from the
        // action file.
        File.Delete(Projektpfad() + ".csv");
        // The single null accepts the default of the confirmation prompt, which the output then
        // shows as Ja.
        IO.Antworte([null]);
        await Gui.NeuStartProjectAsync(false, true);

        Assert.Contains("Soll das Projekt neu aufgesetzt werden? Ja", IO.Ausgabe.ToString());
        Assert.Contains("N1     1050.000     1990.000", Datei(".lst"));
        Gui.CloseProject();
        Assert.Contains("N1;1050;1990;2", Datei(".csv"));
    }

    [Fact]
    public async Task AnzeigenFreierUndEinzelnerPunkte()
    {
        await FestpunkteAsync();
        // Two points are stored and the trial version allows three, so one is reported free.
        Gui.AnzeigeFreiePunkte();
        // Point 12 exists and is printed, point 99 is reported missing, and the empty answer ends
        // the prompting.
        IO.Antworte("12", "99", "");
        await Gui.AnzeigenEinzelnerPunkteAsync();

        var ausgabe = IO.Ausgabe.ToString();
        Assert.Contains("1 Punkt(e) frei", ausgabe);
        Assert.Contains("Punkt? 12\n             12     1100.000     2000.000", ausgabe.ReplaceLineEndings("\n"));
        Assert.Contains("Punkt 99 nicht gefunden", ausgabe);
    }

    [Fact]
    public async Task LoeschenUndUmnummerieren_Probierversion()
    {
        await FestpunkteUndN1Async();
        // These answers would delete N1 and renumber 12 to 13. Without a licence both jobs stop
        // with a message, so the count stays 3 and the listing has no trace of either job.
        IO.Antworte("", "N1", "Ja", "Nein");
        await Gui.LoeschenVonPunktenAsync();
        IO.Antworte("", "12", "13");
        await Gui.UmnummerierenVonPunktenAsync();

        Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(IO.Ausgabe.ToString(), "Diese Funktion erfordert eine Lizenz.").Count);
        Assert.Equal(3, Gui.CurrentProjekt.PunkteCount);
        Assert.DoesNotContain("gelöscht", Datei(".lst"));
        Assert.DoesNotContain("umnummeriert", Datei(".lst"));
    }

    [Fact]
    public async Task Koordinatenverzeichnis()
    {
        await FestpunkteUndN1Async();
        IO.Antworte("");
        await Gui.KoordinatenverzeichnisAsync();

        var lst = Datei(".lst");
        Assert.Contains("    Punktnummer       Rechts         Hoch      Nr.", lst);
        Assert.Contains("              1     1000.000     2000.000        1", lst);
        // The last column is the number of the job that created the point: 1 for the fixed points
        // and 2 for N1.
        Assert.Contains("             N1     1050.000     1990.000        2", lst);
    }

    [Fact]
    public async Task Aktionsdatei_SchreibenNeustartLesen()
    {
        await FestpunkteAsync();
        var vdat = await Gui.ReadAktionenAsync();
        // Neustart erkennt die ersetzte Datei an ihrer späteren Schreibzeit.
        await Task.Delay(50);
        // The appended text is a Kleinpunktberechnung in file form: station 1, end point 12 with
        // length 100, then N1 at 50 and 10.
        await Gui.WriteAktionenAsync(vdat + "\n@Kleinpunktberechnung\n1\n12 100\nN1 50 10\n");
        await Gui.NeuStartProjectAsync(false, false);

        Assert.Contains("@Kleinpunktberechnung", await Gui.ReadAktionenAsync());
        Assert.Contains("N1     1050.000     1990.000", await Gui.ReadLstAsync());
    }

    [Fact]
    public async Task Kommandozeile_Neustart()
    {
        await FestpunkteUndN1Async();
        Gui.CloseProject();
        // Both output files are removed, so the checks below pass only if the restart writes them
        // again.
        File.Delete(Projektpfad() + ".lst");
        File.Delete(Projektpfad() + ".csv");

        // Wie VdatMain mit einem Projektpfad: öffnen, neu starten, schließen.
        ProgrammStart();
        Gui.OpenProject(Projektpfad());
        await Gui.NeuStartProjectAsync(false, false);
        Gui.CloseProject();

        Assert.Contains("N1     1050.000     1990.000", Datei(".lst"));
        Assert.Contains("N1;1050;1990;2", Datei(".csv"));
    }
}

/// <summary>
/// Covers opening, closing and deleting projects, and showing the settings file.
/// </summary>
public class HauptmenueJobTests : VdatTestBasis
{
    [Fact]
    public async Task ProjektOeffnen_LaedtPunkteUndMerktProjekt()
    {
        await FestpunkteAsync();
        Gui.CloseProject();
        // Quit leaves the last project path behind, and the new GuiHelper from ProgrammStart reads
        // it back.
        Gui.Quit();

        ProgrammStart();
        Assert.Equal(Projektpfad(), Gui.LastProjectPath);
        Assert.True(Gui.OpenProject(Gui.LastProjectPath));
        Assert.Equal(2, Gui.CurrentProjekt.PunkteCount);
        Assert.Contains($"Das Projekt '{Projektpfad()}' wurde geöffnet.", IO.Ausgabe.ToString());
    }

    [Fact]
    public async Task ProjektOeffnenSchliessen_Fehlerwege()
    {
        // Ohne offenes Projekt melden Schließen und Berechnungen das, statt abzubrechen.
        Gui.CloseProject();
        await Gui.KleinpunktberechnungAsync();
        Gui.AnzeigeFreiePunkte();
        // CloseProject, KleinpunktberechnungAsync and AnzeigeFreiePunkte each print the message
        // once, giving three.
        Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(IO.Ausgabe.ToString(), "Kein Projekt geöffnet.").Count);

        // Ein Projekt, das sich nicht öffnen lässt, bleibt nicht offen.
        File.WriteAllText(Path.Combine(Wurzel, "datei"), "");
        // The path runs through a plain file named datei, so no project folder can exist there and
        // OpenProject returns false. The next call shows that a valid project still opens
        // afterwards.
        Assert.False(Gui.OpenProject(Path.Combine(Wurzel, "datei", "p")));
        Assert.True(Gui.OpenProject(Projektpfad()));
        Gui.CloseProject();

        // Ein Projektname ohne Ordner liegt im Arbeitsverzeichnis.
        var arbeitsverzeichnis = Directory.GetCurrentDirectory();
        // The working directory belongs to the whole process, so it is restored in finally even if
        // the assertion fails.
        Directory.SetCurrentDirectory(Wurzel);
        try
        {
            Assert.True(Gui.OpenProject("p"));
        }
        finally
        {
            Directory.SetCurrentDirectory(arbeitsverzeichnis);
        }
    }

    [Fact]
    public async Task ProjektLoeschen()
    {
        await FestpunkteAsync("a");
        Gui.CloseProject();
        await FestpunkteAsync("b");
        IO.Antworte("Ja", "Ja");
        // Project b is still open from FestpunkteAsync, so its deletion is refused and its .lst
        // stays. Project a was closed, so all of its a.* files are removed.
        await Gui.DeleteProjectAsync(Projektpfad("b"));
        await Gui.DeleteProjectAsync(Projektpfad("a"));

        Assert.Contains($"Das geöffnete Projekt {Projektpfad("b")} kann nicht gelöscht werden.", IO.Ausgabe.ToString());
        Assert.True(File.Exists(Projektpfad("b") + ".lst"));
        Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(Projektpfad())!, "a.*"));
    }

    [Fact]
    public void EinstellungenAnzeigen()
    {
        File.WriteAllText(Path.Combine(Wurzel, "VDAT", "VDAT.cfg"), "# Seitenlänge\n# im Protokoll\nLstZeilenProSeite = 60\n");
        ProgrammStart();
        Gui.EinstellungenAnzeigen();

        // The two comment lines above the key are shown again above it, followed by the
        // environment variables, which are empty here.
        Assert.Contains("# Seitenlänge\n# im Protokoll\nLstZeilenProSeite = 60\n\nUmgebungsvariablen:\nVDAT.cfg=\nVDAT.lic=", IO.Ausgabe.ToString().ReplaceLineEndings("\n"));
    }
}

public class EinstellungenJobTests : VdatTestBasis
{
    [Fact]
    public async Task EinstellungenEditieren_FormelD()
    {
        await FestpunkteAsync();
        // Sets D to 0.5 + 0.001 * s with the comment Fehlergrenze. For the measured length 100
        // this gives 0.5 + 0.1 = 0.60.
        IO.Antworte("D", "0.5 + 0.001 * s", "Fehlergrenze");
        await Gui.EinstellungenEditierenAsync();
        // Wie im Menü: erst das Anzeigen speichert und übersetzt die geänderten Einstellungen.
        Gui.EinstellungenAnzeigen();
        // The answers give station 1 and end point 12 with length 100 but no new point, which is
        // just enough to print D.
        IO.Antworte("", "1", "", "12", "100", "");
        await Gui.KleinpunktberechnungAsync();
        Assert.Contains("D     0.60", Datei(".lst"));
        Assert.Contains("# Fehlergrenze\nD = 0.5 + 0.001 * s", File.ReadAllText(Path.Combine(Wurzel, "VDAT", "VDAT.cfg")).ReplaceLineEndings("\n"));

        // Leerer Wert löscht die Einstellung: danach gilt wieder die Vorgabe von D.
        IO.Antworte("D", "", "Ja");
        await Gui.EinstellungenEditierenAsync();
        Gui.EinstellungenAnzeigen();
        IO.Antworte("", "1", "", "12", "100", "");
        await Gui.KleinpunktberechnungAsync();
        // 0.16 is the default D for length 100, the same value as in Kleinpunktberechnung.
        Assert.Contains("D     0.16", Datei(".lst"));
        Assert.DoesNotContain("D =", File.ReadAllText(Path.Combine(Wurzel, "VDAT", "VDAT.cfg")));
    }

    [Fact]
    public async Task Formel_M0_UTMGiltNurFuerUTM()
    {
        // FQ lässt sich nicht übersetzen, so rechnet der Interpreter die Formeln.
        File.WriteAllText(Path.Combine(Wurzel, "VDAT", "VDAT.cfg"), "FQ = 0.06 +* S\nM0_UTM = 2\n");
        ProgrammStart();
        Directory.CreateDirectory(Path.Combine(Wurzel, "VDAT", "Projekte"));
        // Project u is written directly as an action file with eight-digit eastings, replayed by
        // the restart and closed before p is built the usual way.
        File.WriteAllText(Projektpfad("u") + ".vdat", "@EingabeVonFestpunkten\n1 32501000 5000000\n12 32501100 5000000\n\n@Kleinpunktberechnung\n1\n12\n");
        Assert.True(Gui.OpenProject(Projektpfad("u")));
        await Gui.NeuStartProjectAsync(false, false);
        Gui.CloseProject();
        await FestpunkteUndN1Async();

        // Only u is listed as UTM, so only u gets M0_UTM = 2; p keeps M0 = 1.
        Assert.Contains("M0=2, Koordinatensystem=UTM", Datei(".lst", "u"));
        Assert.Contains("M0=1, Koordinatensystem=Unbekannt", Datei(".lst"));
    }

    [Fact]
    public async Task Formel_SyntaxfehlerWirdGemeldet()
    {
        File.WriteAllText(Path.Combine(Wurzel, "VDAT", "VDAT.cfg"), "D = 0.5 +* s\n");
        ProgrammStart();
        await FestpunkteAsync();
        IO.Antworte("", "1", "", "12", "100", "Nein");
        // The bad formula only shows up when the job evaluates D. The last answer, Nein, replies
        // to the prompt that follows the error.
        await Gui.KleinpunktberechnungAsync();

        var ausgabe = IO.Ausgabe.ToString();
        Assert.Contains("'=> 0.5 +* s;'", ausgabe);
        Assert.Contains("Fehler in Formel D: Unzulässiges Zeichen.", ausgabe);
    }
}
