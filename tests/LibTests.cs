/*
 * Checks the formula interpreter and PreferenceManager from CaldeLorLib directly, without
 * GuiHelper. Rechne evaluates a formula with the variables s (default 0) and n = 3. The preference
 * test works in a temporary folder, which it deletes in finally.
 */
using CaldeLor.Lib.Base;
using Xunit;

namespace CaldeLor.Vdat.Tests;

/// <summary>
/// Formelinterpreter und Einstellungsdatei aus CaldeLorLib.
/// </summary>
public class LibTests
{
    private static double Rechne(string formel, double s = 0) =>
        new FunctionInterpreter(formel).GetResultAsDouble(new Dictionary<string, object> { ["s"] = s, ["n"] = 3 });

    [Fact]
    public void FunctionInterpreter_RangfolgeVorzeichenWurzelVariablen()
    {
        // Multiplication binds before addition, and / and - group left to right: 8/2/2 is (8/2)/2
        // = 2, and 2-3-4 is -5.
        Assert.Equal(14, Rechne("2+3*4"));
        Assert.Equal(2, Rechne("8/2/2"));
        Assert.Equal(-5, Rechne("2-3-4"));
        Assert.Equal(-6, Rechne("-2*3"));
        Assert.Equal(20, Rechne("(2+3)*4"));
        // With s = 100 this is 0.5 + 0.001 * 100 = 0.6, compared to 12 decimals because of binary
        // rounding.
        Assert.Equal(0.6, Rechne("0.5 + 0.001 * s", 100), 12);
        Assert.Equal(7, Rechne("Sqrt(16) + n"));
    }

    [Theory]
    [InlineData("1/(2-2)", "Division durch Null.")]
    [InlineData("Sqrt(0-4)", "Wurzel aus negativer Zahl.")]
    [InlineData("(1+2", ") erwartet.")]
    [InlineData("Sqrt 4", "( erwartet.")]
    [InlineData("1+2)", "Unzulässiges Zeichen.")]
    [InlineData("2*x", "Unzulässiges Zeichen.")]
    public void FunctionInterpreter_Fehler(string formel, string meldung)
    {
        // Each fault is thrown as a MsgException with its message. An unknown name such as x and a
        // surplus ) both count as an illegal character.
        Assert.Equal(meldung, Assert.Throws<MsgException>(() => Rechne(formel)).Message);
    }

    [Fact]
    public void FunctionInterpreter_ValidatePrueftKlammern()
    {
        Assert.True(new FunctionInterpreter("(1+2)*3").Validate(out _));
        // Validate returns false with a message when opening and closing parentheses don't pair
        // up.
        Assert.False(new FunctionInterpreter("((1+2)*3").Validate(out var meldung));
        Assert.Equal("Klammern ungleich vorhanden.", meldung);
    }

    [Fact]
    public void PreferenceManager_LadenSpeichernMitKommentarenUndBak()
    {
        var ordner = Directory.CreateTempSubdirectory("vdatpm").FullName;
        try
        {
            var datei = Path.Combine(ordner, "T.cfg");
            // The leading comment block ends at the blank line and is kept as the file header. The
            // comment lines directly above a key become its Comment, and b appears twice.
            var alt = "# Kopf\n# zweite Kopfzeile\n\n# Kommentar a\n# zweite Zeile\na = 1\nb = x\nb = y\n";
            File.WriteAllText(datei, alt);
            var pm = new PreferenceManager(new TestIO(), "T", "cfg", ordner);
            Assert.True(pm.Load());
            Assert.True(pm.TryGetPreference("a", out var a));
            Assert.Equal("Kommentar a\nzweite Zeile", a.Comment);
            pm.SetPreference(new Preference("b", "z", "neu"));
            // After SetPreference only one b remains, with the value z.
            Assert.Equal(["a = 1", "b = z"], pm.EnumPreferences().Select(p => p.ToString()));

            pm.Save();
            // Save copies the old text to .bak, then writes a dated first line, the old header and
            // each key below its comment.
            Assert.Equal(alt, File.ReadAllText(datei + ".bak"));
            var text = File.ReadAllText(datei).ReplaceLineEndings("\n");
            Assert.StartsWith("# Gespeichert am ", text);
            Assert.EndsWith("\n# Kopf\n# zweite Kopfzeile\n\n# Kommentar a\n# zweite Zeile\na = 1\n\n# neu\nb = z\n", text);

            var neu = new PreferenceManager(new TestIO(), "T", "cfg", ordner);
            Assert.True(neu.Load());
            Assert.True(neu.TryGetPreference("b", out var b) && b.Comment == "neu" && b.ValueToString == "z");
            // A freshly loaded manager counts as unchanged.
            Assert.False(neu.HasChanged);
        }
        finally
        {
            Directory.Delete(ordner, true);
        }
    }
}
