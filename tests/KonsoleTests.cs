/*
 * Drives VdatTGui.InputMLAsync through a redirected console. EingabeAsync swaps Console.In and
 * Console.Out, returns the result together with everything printed, and restores both streams in
 * finally so later code keeps the real console.
 */
using CaldeLor.Vdat.TGui;
using Xunit;

namespace CaldeLor.Vdat.Tests;

/// <summary>
/// Eingaberegeln von VdatTGui an einer umgeleiteten Konsole.
/// </summary>
public class KonsoleTests
{
    private static async Task<(string, string)> EingabeAsync(string eingabe, string vorgabe)
    {
        var alterIn = Console.In;
        var alterOut = Console.Out;
        var ausgabe = new StringWriter();
        try
        {
            Console.SetIn(new StringReader(eingabe));
            Console.SetOut(ausgabe);
            var ergebnis = await new VdatTGui().InputMLAsync("Beschreibung", vorgabe);
            return (ergebnis, ausgabe.ToString());
        }
        finally
        {
            Console.SetIn(alterIn);
            Console.SetOut(alterOut);
        }
    }

    [Fact]
    public async Task InputML_ZeilenumbruchUndVorgabe()
    {
        // Outer spaces are trimmed, and a typed backslash-n becomes a real line break.
        Assert.Equal("Zeile 1\nZeile 2", (await EingabeAsync(" Zeile 1\\nZeile 2 \n", "")).Item1);

        // An empty line against a default prints the default with its break shown as backslash-n,
        // asks whether to keep it, and returns it unchanged.
        var (ergebnis, ausgabe) = await EingabeAsync("\n", "alt\nzwei");
        Assert.Equal("alt\nzwei", ergebnis);
        Assert.Contains("alt\\nzwei", ausgabe);
        Assert.Contains("Bisherigen Wert übernehmen? ", ausgabe);
    }
}
