/*
 * Checks the rules beneath the jobs: replay of action files on restart, the trial version's point
 * limit, loading of point files, handling of repeated points, the page layout of the listing, and
 * the error paths of single jobs. Several tests write a .vdat directly with
 * ProjektMitSchrittenAsync and replay it through NeuStartProjectAsync, so the step text format is
 * itself under test.
 */
using Xunit;

namespace CaldeLor.Vdat.Tests;

/// <summary>
/// Regeln und Fehlerwege, auf denen die Aufgaben ruhen.
/// </summary>
public class RegelTests : VdatTestBasis
{
    /// <summary>
    /// Writes the steps as the project's action file before opening, so the project starts from
    /// exactly this text.
    /// </summary>
    private async Task ProjektMitSchrittenAsync(string vdat)
    {
        Directory.CreateDirectory(Path.Combine(Wurzel, "VDAT", "Projekte"));
        File.WriteAllText(Projektpfad() + ".vdat", vdat);
        Assert.True(Gui.OpenProject(Projektpfad()));
    }

    [Fact]
    public async Task Flaechenberechnung_ZweiTeilflaechen_GesamtflaecheBeiJedemNeustartGleich()
    {
        // Triangle 1, 2, 3 has legs of 100 and an area of 5000. The step lists it twice, as 1 2 3
        // 1 and then 2 3 1 2, both in the same turning sense, which gives -10000.
        await ProjektMitSchrittenAsync("@EingabeVonFestpunkten\n1 3512000 5800000\n2 3512100 5800000\n3 3512000 5800100\n"
            + "@Flaechenberechnung\n1\n2\n3\n1\n2\n3\n1\n2\n");
        // Runs twice, so a total that built up across restarts would show.
        for (int i = 0; i < 2; i++)
        {
            await Gui.NeuStartProjectAsync(false, false);
            Assert.Contains("Gesamtfläche: -10000.00, Natur: -9999.96", Datei(".lst"));
        }
    }

    [Fact]
    public async Task Probierversion_VierterPunktWirdAbgewiesen()
    {
        await FestpunkteUndN1Async();
        // The two fixed points plus N1 already fill the three-point limit, so N2 is refused and
        // the count stays 3.
        IO.Antworte("", "N2", "1", "1", "");
        await Gui.EingabeVonFestpunktenAsync();

        Assert.Contains("Maximal Punktanzahl (3) erreicht.", IO.Ausgabe.ToString());
        Assert.Equal(3, Gui.CurrentProjekt.PunkteCount);
    }

    [Fact]
    public void Punktdatei_DoppeltePunkteUndFehlenderKopf()
    {
        Directory.CreateDirectory(Path.Combine(Wurzel, "VDAT", "Projekte"));
        // a.csv repeats point 1 in its third line; only the first copy is kept.
        File.WriteAllText(Projektpfad("a") + ".csv", "PktNr;Rechts;Hoch;ErstNr\n1;1000;2000;1\n1;5;5;1\n");
        // b.csv lacks the header line, so none of its points are loaded.
        File.WriteAllText(Projektpfad("b") + ".csv", "1;1000;2000;1\n");

        Assert.True(Gui.OpenProject(Projektpfad("a")));
        Assert.Equal(1, Gui.CurrentProjekt.PunkteCount);
        Gui.CloseProject();
        Assert.True(Gui.OpenProject(Projektpfad("b")));
        Assert.Equal(0, Gui.CurrentProjekt.PunkteCount);

        var ausgabe = IO.Ausgabe.ToString();
        Assert.Contains("a.csv, Zeile 3: Punkt doppelt in '1;5;5;1'.", ausgabe);
        Assert.Contains($"Header 'PktNr;Rechts;Hoch;ErstNr' fehlt in {Projektpfad("b")}.csv.", ausgabe);
    }

    [Fact]
    public async Task Aktionsfolge_KommentareBeschreibungUnbekannterSchritt()
    {
        // The comment lines before @ form the step's description, the comment inside the step
        // stays with it, and @Unbekannt names no known job but keeps its line.
        const string schritte = "# Festpunkte\n# aus Liste\n@EingabeVonFestpunkten\n1 1000 2000\n#Kommentar im Schritt\n12 1100 2000\n\n@Unbekannt\nZeile a\n";
        await ProjektMitSchrittenAsync("# Kopf\n\n" + schritte);
        await Gui.NeuStartProjectAsync(false, false);
        IO.Antworte("", "1", "", "12", "100", "N1", "50", "10", "");
        await Gui.KleinpunktberechnungAsync();
        Gui.CloseProject();

        // Gespeichert: Kopf, Beschreibungen, Kommentare und der unbekannte Schritt bleiben.
        var gespeichert = Datei(".vdat").ReplaceLineEndings("\n");
        // The new step is appended after the unknown one, and all the text before it is kept.
        Assert.Contains("\n# Kopf\n\n" + schritte + "\n@Kleinpunktberechnung\n", gespeichert);

        // Wieder geladen ergeben sich dieselben Schritte.
        ProgrammStart();
        Assert.True(Gui.OpenProject(Projektpfad()));
        await Gui.NeuStartProjectAsync(false, false);
        var lst = Datei(".lst");
        Assert.Contains("Festpunkte\naus Liste\n", lst.ReplaceLineEndings("\n"));
        Assert.Contains("Kommentar im Schritt", lst);
        // The unknown step is listed as not implemented, together with its raw lines.
        Assert.Contains("*** nicht implementiert ***\nZeile a\n", lst.ReplaceLineEndings("\n"));
        Assert.Contains("N1     1050.000     1990.000", lst);
    }

    [Fact]
    public async Task Neustart_FehlerhafterSchrittBeendetMitZeile()
    {
        await ProjektMitSchrittenAsync("@EingabeVonFestpunkten\n1 1000 2000\n12 1100 2000\n\n@Kleinpunktberechnung\n1\n99 100\n\n@EingabeVonFestpunkten\n3 0 0\n");
        await Gui.NeuStartProjectAsync(false, false);

        Assert.Contains("Zeile 7: Punkt 99 ist nicht vorhanden.", IO.Ausgabe.ToString());
        Assert.Equal(2, Gui.CurrentProjekt.PunkteCount);
    }

    [Fact]
    public async Task NeuerPunkt_VorhandenerPunkt()
    {
        await FestpunkteAsync();
        // Point 12 is entered three times. 1100.02/2000.02 with choice 2 averages to
        // 1100.010/2000.010, then 1100.1/2000 with choice 3 replaces it, then 0/0 with choice 4
        // leaves it as it was, as the .csv shows. N2 becomes the third point.
        IO.Antworte("", "12", "1100.02", "2000.02", "", "2", "12", "1100.1", "2000", "3", "12", "0", "0", "4",
            "12", "1", "1", "1", "N2", "");
        await Gui.EingabeVonFestpunktenAsync();
        Gui.CloseProject();

        var lst = Datei(".lst");
        // The difference is old minus new: 1100 - 1100.02 = -0.020 on both axes.
        Assert.Contains("Differenz       -0.020       -0.020", IO.Ausgabe.ToString());
        Assert.Contains("12     1100.010     2000.010\n\tMittel aus", lst.ReplaceLineEndings("\n"));
        Assert.Contains("12     1100.100     2000.000\n\tüberschreibt              12     1100.010     2000.010", lst.ReplaceLineEndings("\n"));
        Assert.Contains("12;1100.1;2000;", Datei(".csv"));
        Assert.Contains("N2;1;1;2", Datei(".csv"));
        // The action file keeps the entries marked mittel and neu, so the restart can repeat each
        // choice. No line for the 0/0 entry appears between them.
        Assert.Contains("12      1100.02      2000.02 mittel\n             12       1100.1         2000 neu\n             N2            1            1\n", Datei(".vdat").ReplaceLineEndings("\n"));

        // Der Neustart rechnet mittel und neu aus der Schrittdatei gleich.
        var csv = Datei(".csv");
        Assert.True(Gui.OpenProject(Projektpfad()));
        await Gui.NeuStartProjectAsync(false, false);
        Gui.CloseProject();
        Assert.Equal(csv, Datei(".csv"));
    }

    [Fact]
    public async Task Protokoll_SeitenUndKoordinatenverzeichnis()
    {
        // With 15 lines per page, the listing of three points spills over several pages.
        File.WriteAllText(Path.Combine(Wurzel, "VDAT", "VDAT.cfg"), "LstZeilenProSeite = 15\n");
        ProgrammStart();
        await FestpunkteUndN1Async();
        IO.Antworte("");
        await Gui.KoordinatenverzeichnisAsync();

        // Pages are split at form feeds. Each page begins with a line ending in its page number
        // and holds at most 15 lines.
        var seiten = Datei(".lst").Replace("\r\n", "\n").Split("\f\n");
        Assert.True(seiten.Length >= 3);
        for (int i = 0; i < seiten.Length; i++)
        {
            Assert.EndsWith($"Seite {i + 1}", seiten[i].Split('\n')[0]);
            Assert.True(seiten[i].TrimEnd('\n').Split('\n').Length <= 15);
        }
        // Das Verzeichnis beginnt auf einer eigenen Seite.
        Assert.Matches(@"^.*\nProbierversion\n\n\nKoordinatenverzeichnis\.+Nr\. +3\n +Punktnummer +Rechts +Hoch +Nr\.\n-{50}\n +1 +1000\.000 +2000\.000 +1\n", seiten[^1]);
    }

    [Fact]
    public async Task Fehlerwege_UngueltigeZahlFehlenderEndpunktUndStreckeNull()
    {
        await FestpunkteAsync();
        // abc is rejected and asked again, so _u ends up at 1/2.
        IO.Antworte("", "_u", "abc", "1", "2", "");
        await Gui.EingabeVonFestpunktenAsync();
        IO.Antworte("", "");
        await Gui.KleinpunktberechnungAsync();
        // Station 1 without an end point fails with 'Endpunkt erforderlich'. Nein answers the
        // prompt that follows the error.
        IO.Antworte("", "1", "", "", "Nein");
        await Gui.KleinpunktberechnungAsync();
        // Start and end are both 1, so the line length is zero.
        IO.Antworte("", "1", "", "1", "Nein");
        await Gui.UmformungAufMessungslinieAsync();
        Gui.CloseProject();

        var ausgabe = IO.Ausgabe.ToString().ReplaceLineEndings("\n");
        Assert.Contains("Rechts? abc\nUngültige Eingabe!\nRechts? 1\nHoch? 2\n", ausgabe);
        Assert.Contains("Es ist ein Fehler aufgetreten:\nEndpunkt erforderlich\n", ausgabe);
        Assert.Contains("Es ist ein Fehler aufgetreten:\nStrecke = 0!\n", ausgabe);
        // Failed jobs are not written to the action file.
        Assert.DoesNotContain("@Kleinpunktberechnung", Datei(".vdat"));
        Assert.DoesNotContain("@Umformung", Datei(".vdat"));
    }

    [Fact]
    public async Task Fehlerwege_KeinSchnittpunkt()
    {
        await FestpunkteAsync();
        // The second line again runs through 1 and 12, so no single crossing point exists.
        IO.Antworte("", "1", "", "12", null, "", "", "", "1", "", "12", null, "", "", "10");
        await Gui.GeradenschnittAsync();
        // Radii of 10 about 1 and 12 can't bridge their distance of 100, so the arcs don't meet
        // and _b is never stored.
        IO.Antworte("", "1", "", "12", null, "_b", "10", "10", "Ja", "");
        await Gui.BogenschlagAsync();

        Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(IO.Ausgabe.ToString(), "Der Schnittpunkt konnte nicht berechnet werden.").Count);
        Assert.DoesNotContain("_b", Datei(".lst"));
    }

    [Fact]
    public async Task Bogenschlag_AnlegemassMitMassstabsfaktor()
    {
        File.WriteAllText(Path.Combine(Wurzel, "VDAT", "VDAT.cfg"), "M0 = 2\n");
        ProgrammStart();
        await FestpunkteAsync();
        // With M0 = 2 the measured 35.35534, half of 70.7107, give the same _b as the Bogenschlag
        // job test.
        IO.Antworte("", "1", "10", "12", null, "_b", "35.35534", "35.35534", "Ja", "");
        await Gui.BogenschlagAsync();

        Assert.Contains("_b     1050.000     1950.000", Datei(".lst"));
    }

    [Fact]
    public async Task Fehlerwege_ZuWenigIdentischePunkte()
    {
        await FestpunkteAsync();
        // Only point 1 is given as an identical point. Answering Ja cancels, which ends the job
        // with 'Vorzeitiger Abbruch'.
        IO.Antworte("", "1", "12", "", "Ja", "Nein");
        await Gui.KoordinatentransformationAsync();
        Assert.Contains("Mindestens 2 identische Punkte erforderlich. Abbrechen? Ja\nEs ist ein Fehler aufgetreten:\nVorzeitiger Abbruch.",
            IO.Ausgabe.ToString().ReplaceLineEndings("\n"));

        var schritte = await Gui.ReadAktionenAsync();
        await Task.Delay(50);
        // The appended free stationing has a single observation, so the replay stops on the same
        // rule and reports the line of the action file.
        await Gui.WriteAktionenAsync(schritte + "\n@FreieStationierung\n1 250 70.7107\n4\n_s\n");
        await Gui.NeuStartProjectAsync(false, false);
        Assert.Contains("Zeile 9: Mindestens 2 identische Punkte erforderlich.", IO.Ausgabe.ToString());
    }
}
