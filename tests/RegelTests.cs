using Xunit;

namespace CaldeLor.Vdat.Tests;

/// <summary>
/// Regeln und Fehlerwege, auf denen die Aufgaben ruhen.
/// </summary>
public class RegelTests : VdatTestBasis
{
    private async Task ProjektMitSchrittenAsync(string vdat)
    {
        Directory.CreateDirectory(Path.Combine(Wurzel, "VDAT", "Projekte"));
        File.WriteAllText(Projektpfad() + ".vdat", vdat);
        Assert.True(Gui.OpenProject(Projektpfad()));
    }

    [Fact]
    public async Task Flaechenberechnung_ZweiTeilflaechen_GesamtflaecheBeiJedemNeustartGleich()
    {
        await ProjektMitSchrittenAsync("@EingabeVonFestpunkten\n1 3512000 5800000\n2 3512100 5800000\n3 3512000 5800100\n"
            + "@Flaechenberechnung\n1\n2\n3\n1\n2\n3\n1\n2\n");
        for (int i = 0; i < 2; i++)
        {
            await Gui.NeuStartProjectAsync(false, false);
            Assert.Contains("Gesamtfläche: -10000.00, Natur: -9999.96", Datei(".lst"));
        }
    }
}
