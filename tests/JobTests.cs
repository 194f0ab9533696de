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
}
