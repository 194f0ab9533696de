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
        Gui.CloseProject();

        Assert.Equal("PktNr;Rechts;Hoch;ErstNr\n1;1000;2000;1\n12;1100;2000;1\n", Datei(".csv").ReplaceLineEndings("\n"));
        var lst = Datei(".lst");
        Assert.Contains("Probierversion", lst);
        Assert.Matches(@"EingabeVonFestpunkten\.+Nr\. +1", lst);
        Assert.Contains("              1     1000.000     2000.000", lst);
        Assert.Contains("             12     1100.000     2000.000", lst);
        Assert.Contains("@EingabeVonFestpunkten", Datei(".vdat"));
    }

    [Fact]
    public async Task Kleinpunktberechnung()
    {
        await FestpunkteUndN1Async();

        Assert.Contains("Endmaß (gem)        100.00 F     0.00 D     0.16", IO.Ausgabe.ToString());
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
        Assert.Contains("Fläche:   500.00 DF     4.62", Datei(".lst"));
    }
}
