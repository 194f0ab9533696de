using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using CaldeLor.Lib.Interfaces;
using CaldeLor.Vdat.Base;
using Xunit;

// GuiHelper, Punkt und RechnerFunktionen halten statische Einstellungen: Tests nacheinander.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CaldeLor.Vdat.Tests;

internal static class Kultur
{
    /// <summary>
    /// Die Zahlen der Aufgaben sind mit Punkt als Dezimaltrenner ein- und ausgegeben.
    /// </summary>
    [ModuleInitializer]
    internal static void Init() => CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
}

/// <summary>
/// Beantwortet die Eingaben der Reihe nach wie ein Benutzer an der Konsole: null übernimmt den
/// Vorgabewert (Enter), "" löscht ihn (Escape, Enter). Alle Ausgaben werden mitgeschrieben.
/// </summary>
public sealed class TestIO : ILibIO
{
    private readonly Queue<string?> Antworten = new();
    public StringBuilder Ausgabe { get; } = new();

    public void Antworte(params string?[] antworten)
    {
        foreach (var a in antworten) Antworten.Enqueue(a);
    }

    public void ShowMessage(string msg) => Ausgabe.AppendLine(msg);
    public void FlashMessage(string msg) { }
    public void ShowMessage(string msg, Exception ex) => Ausgabe.AppendLine($"{msg}\n{ex.Message}");
    public void ShowProtocol(string msg) => Ausgabe.AppendLine(msg);
    public void Print(string s) => Ausgabe.Append(s);
    public void PrintLine(string s) => Ausgabe.AppendLine(s);

    public Task<string> InputAsync(string prompt, string defaultValue = "")
    {
        if (!Antworten.TryDequeue(out var antwort))
            throw new InvalidOperationException($"Keine Antwort für '{prompt}'.");
        Ausgabe.AppendLine($"{prompt}? {antwort ?? defaultValue}");
        return Task.FromResult(antwort ?? defaultValue);
    }

    public Task<string> InputMLAsync(string prompt, string defaultValue = "") => InputAsync(prompt, defaultValue);

    public async Task<bool> AscAsync(string prompt, string accept = "Ja", string cancel = "Nein")
        => (await InputAsync(prompt, accept)).Equals(accept, StringComparison.CurrentCultureIgnoreCase);
}

/// <summary>
/// Ein GuiHelper auf einem leeren Wurzelordner mit VDAT-Ordner, wie VdatTGui ihn anlegt.
/// </summary>
public abstract class VdatTestBasis : IDisposable
{
    protected readonly string Wurzel = Directory.CreateTempSubdirectory("vdat").FullName;
    protected readonly TestIO IO = new();
    protected GuiHelper Gui = null!;

    protected VdatTestBasis()
    {
        Directory.CreateDirectory(Path.Combine(Wurzel, "VDAT"));
        ProgrammStart();
        // Formeln und die Fußzeile eines früheren Tests gelten hier nicht.
        RechnerFunktionen.CompilePreferencesAsync(Gui.PreferenceManager).Wait();
        DefaultAktion.Reset();
    }

    /// <summary>
    /// Ein neuer GuiHelper, wie VdatTGui ihn beim Programmstart anlegt.
    /// </summary>
    protected void ProgrammStart() => Gui = new GuiHelper(IO, Wurzel + Path.DirectorySeparatorChar);

    protected string Projektpfad(string name = "p") => Path.Combine(Wurzel, "VDAT", "Projekte", name);

    protected string Datei(string endung, string name = "p") => File.ReadAllText(Projektpfad(name) + endung);

    /// <summary>
    /// Öffnet ein Projekt mit den Festpunkten 1 (1000/2000) und 12 (1100/2000) über den Menüpunkt d.
    /// </summary>
    protected async Task FestpunkteAsync(string name = "p")
    {
        Assert.True(Gui.OpenProject(Projektpfad(name)));
        IO.Antworte("", "1", "1000", "2000", "12", "1100", "2000", "");
        await Gui.EingabeVonFestpunktenAsync();
    }

    /// <summary>
    /// Dazu N1 (1050/1990) aus der Kleinpunktberechnung auf 1-12 (Menüpunkt kb).
    /// </summary>
    protected async Task FestpunkteUndN1Async(string name = "p")
    {
        await FestpunkteAsync(name);
        IO.Antworte("", "1", "", "12", "100", "N1", "50", "10", "");
        await Gui.KleinpunktberechnungAsync();
    }

    public void Dispose() => Directory.Delete(Wurzel, true);
}
