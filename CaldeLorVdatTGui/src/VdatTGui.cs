/*
 * Console front end for the calculation library. It implements ILibIO so that GuiHelper, which is
 * created with this instance as its I/O target, prints its output and asks for input through these
 * methods. Run blocks on the main-menu loop. Choosing "o" opens a project and enters the project
 * menu, which hands each choice to GuiHelper until "q" closes the project and returns to the main
 * menu. Every message method saves the console colour and sets it back afterwards.
 */
using System.Threading.Tasks;
using System;
using CaldeLor.Lib.Base;
using CaldeLor.Lib.Interfaces;
using CaldeLor.Vdat.Base;

namespace CaldeLor.Vdat.TGui;

public sealed class VdatTGui : ILibIO
{
    /// <summary>
    /// Set only in the constructor. Main and every menu action work through this helper.
    /// </summary>
    public GuiHelper GuiHelper { get; private init; }

    public VdatTGui()
    {
        Console.WriteLine("");
        // Passes this object as the helper's I/O, plus a root path built with the platform
        // separator, which gives "C:\" on Windows and "C:/" elsewhere.
        GuiHelper = new(this, $"C:{System.IO.Path.DirectorySeparatorChar}");

        // The title and licence text come from the helper, so they can only be printed after the
        // helper has been constructed.
        Console.WriteLine($"{GuiHelper.VdatProgInfos.Titel}");
        Console.WriteLine($"{GuiHelper.VdatProgInfos.LizensiertFuer}");
    }

    #region IO
    public void ShowMessage(string msg)
    {
        // Saving the colour and restoring it keeps later output from staying dark yellow.
        ConsoleColor cc = Console.ForegroundColor;
        Console.ForegroundColor = ConsoleColor.DarkYellow;
        Console.WriteLine(msg);
        Console.ForegroundColor = cc;
    }
    /// <summary>
    /// Shows transient status text that the next output overwrites. A null message is ignored.
    /// </summary>
    public void FlashMessage(string msg)
    {
        if (msg == null)
            return;

        const int lmsg = 40;

        ConsoleColor cc = Console.ForegroundColor;
        Console.ForegroundColor = ConsoleColor.Yellow;
        // Pads to 40 characters, so a longer earlier flash is fully covered. For example, "Rechne"
        // becomes 40 characters, followed by 40 backspaces that move the cursor back. A message
        // longer than 40 characters is not padded, and it gets as many backspaces as its own
        // length.
        msg = msg.PadRight(lmsg);
        Console.Write($"{msg}{"".PadRight(msg.Length, '\b')}");
        Console.ForegroundColor = cc;
    }
    public void ShowMessage(string msg, Exception ex)
    {
        ConsoleColor cc = Console.ForegroundColor;
        Console.ForegroundColor = ConsoleColor.Red;
        // The caller's message and the exception text go on separate lines, in red.
        Console.WriteLine($"{msg}\n{ex.Message}");
        Console.ForegroundColor = cc;
    }
    public void ShowProtocol(string msg)
    {
        ConsoleColor cc = Console.ForegroundColor;
        Console.ForegroundColor =ConsoleColor.DarkGreen;
        Console.WriteLine(msg);
        Console.ForegroundColor = cc;
    }
    public Task<string> InputAsync(string prompt, string defaultValue = "")
    {
        // Reads synchronously and returns an already completed task. ConsoleExt supplies the
        // default value, the prompt gets "? " added, and surrounding whitespace is trimmed from
        // the result.
        return Task.FromResult(ConsoleExt.ReadInputWithDefault(defaultValue, $"{prompt}? ").Trim());
    }

    /// <summary>
    /// Reads multi-line text on a single console line. The user types a literal backslash-n for
    /// each line break, so "a\nb" returns "a", a newline and "b".
    /// </summary>
    public async Task<string> InputMLAsync(string prompt, string defaultValue = "")
    {
        prompt += " (\\n für neue Zeile)";
        if (string.IsNullOrEmpty(defaultValue))
            Console.Write($"{prompt}? ");
        else
        {
            Console.WriteLine($"{prompt}?");
            // Shows the current value with its line breaks escaped, in the same form the user
            // would type it.
            Console.WriteLine($"{defaultValue.Replace("\n", "\\n")}");
        }

        string s = Console.ReadLine();

        if (string.IsNullOrEmpty(s))
        {
            // On an empty entry the default is kept only if one exists and the user confirms it.
            // Otherwise the result is an empty string, not the default.
            var useDefault = !string.IsNullOrEmpty(defaultValue);

            if (useDefault)
                useDefault = await AscAsync("Bisherigen Wert übernehmen");

            if (useDefault)
                s = defaultValue;
            else
                return string.Empty;
        }

        return s.Trim().Replace("\\n", "\n");
    }
    /// <summary>
    /// Repeats the question until the answer matches accept or cancel, ignoring case under the
    /// current culture. The accept text is passed as the default input. Returns true only for the
    /// accept answer.
    /// </summary>
    public async Task<bool> AscAsync(string prompt, string accept = "Ja", string cancel = "Nein")
    {
        string antwort;
        do
        {
            antwort = await InputAsync(prompt, accept);
            // After the first answer, the prompt becomes a reminder such as "Ja oder Nein!".
            prompt = $"{accept} oder {cancel}!";
        } while (!antwort.Equals(accept, StringComparison.CurrentCultureIgnoreCase)
                && !antwort.Equals(cancel, StringComparison.CurrentCultureIgnoreCase));
        
        return antwort.Equals(accept, StringComparison.CurrentCultureIgnoreCase);
    }
    public void Print(string s) => Console.Write(s);
    public void PrintLine(string s) => Console.WriteLine(s);

    #endregion

    public void Run()
    {
        // Blocks until the menu ends, so the program does not exit mid-operation and exceptions
        // from the menu are not lost.
        HauptMenueAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Only "q" leaves this loop, after GuiHelper.Quit. Every other choice, including an invalid
    /// one, redisplays the menu.
    /// </summary>
    private async Task HauptMenueAsync()
    {
        while (true)
        {
            Console.WriteLine("");
            Console.WriteLine("VDAT - Hauptmenü");
            Console.WriteLine("----------------");
            Console.WriteLine("o - Projekt öffnen/neu anlegen");
            Console.WriteLine("l - Projekt löschen");
            Console.WriteLine("a - Einstellungen anzeigen");
            Console.WriteLine("e - Einstellungen editieren");
            Console.WriteLine("q - Programm beenden");
            Console.WriteLine();

            // Lowercasing the input lets "O" and "o" select the same entry.
            switch ((await InputAsync("Auswahl", "")).ToLower())
            {
                case "o":
                    // The project menu is entered only if a project was actually opened.
                    if (!await ProjektOeffnenAsync()) continue;

                    await ProjektMenueAsync();
                    continue;
                case "l":
                    await ProjektLoeschenAsync();
                    continue;
                case "a":
                    GuiHelper.EinstellungenAnzeigen();
                    continue;
                case "e":
                    await GuiHelper.EinstellungenEditierenAsync();
                    continue;
                case "q":
                    GuiHelper.Quit();
                    return;
                default:
                    ShowMessage("Ungültige Auswahl.");
                    // Leaves only the switch, so the while loop redraws the menu just as continue
                    // does.
                    break;
            }
        }
    }

    private async Task<bool> ProjektOeffnenAsync()
    {
        // Offers the last used project path as the default. An empty name returns false without
        // trying to open anything.
        string name = await InputAsync("Projektname", GuiHelper.LastProjectPath);
        if (!string.IsNullOrEmpty(name) && GuiHelper.OpenProject(name))
            return true;

        return false;
    }

    private async Task ProjektLoeschenAsync()
    {
        string name = await InputAsync("Projektname", GuiHelper.LastProjectPath);
        // An empty name skips deletion.
        if (!string.IsNullOrEmpty(name))
            await GuiHelper.DeleteProjectAsync(name, true);
    }

    private async Task ProjektMenueAsync()
    {
        // Built once before the loop, so the name stays fixed while this menu is shown.
        string titel = $"VDAT - Projektmenü (Projekt {GuiHelper.CurrentProjektname})";
        while (true)
        {
            Console.WriteLine("".PadLeft(40));
            Console.WriteLine($"{titel}");
            // The underline is exactly as long as the title.
            Console.WriteLine("".PadLeft(titel.Length, '-'));
            // Padding the left column to 34 characters lines up the second column of commands.
            Console.WriteLine("kb - Kleinpunktberechnung".PadRight(34) + "n - Neustart");
            Console.WriteLine("fb - Flächenberechnung".PadRight(34) + "z - Anzeigen freier Punkte");
            Console.WriteLine("gs - Geradenschnitt".PadRight(34) + "d - Eingabe von Festpunkten");
            Console.WriteLine("um - Umformung auf Messungslinie".PadRight(34) + "m - Anzeigen einzelner Punkte");
            Console.WriteLine("kt - Koordinaten Transformation".PadRight(34) + "l - Löschen von Punkten");
            Console.WriteLine("po - Polaraufnahme".PadRight(34) + "x - Umnummerieren von Punkten");
            Console.WriteLine("pa - Polarabsteckung".PadRight(34) + "k - Koordinatenverzeichnis");
            Console.WriteLine("bs - Bogenschlag".PadRight(34) + "q - Projekt schließen");
            Console.WriteLine("kg - Schnitt Kreis/Gerade");
            Console.WriteLine("pz - Polygonzug");
            Console.WriteLine("fs - Freie Stationierung");
            Console.WriteLine("rs - Rückwärtsschnitt");
            Console.WriteLine("vs - Vorwärtsschnitt");
            Console.WriteLine();

            switch ((await InputAsync("Auswahl", "")).ToLower())
            {
                case "kb":
                    await GuiHelper.KleinpunktberechnungAsync();
                    continue;
                case "fb":
                    await GuiHelper.FlaechenberechnungAsync();
                    continue;
                case "gs":
                    await GuiHelper.GeradenschnittAsync();
                    continue;
                case "um":
                    await GuiHelper.UmformungAufMessungslinieAsync();
                    continue;
                case "kt":
                    await GuiHelper.KoordinatentransformationAsync();
                    continue;
                case "po":
                    await GuiHelper.PolaraufnahmeAsync();
                    continue;
                case "pa":
                    await GuiHelper.PolarabsteckungAsync();
                    continue;
                case "bs":
                    await GuiHelper.BogenschlagAsync();
                    continue;
                case "kg":
                    await GuiHelper.SchnittKreisGeradeAsync();
                    continue;
                case "pz":
                    await GuiHelper.PolygonzugAsync();
                    continue;
                case "fs":
                    await GuiHelper.FreieStationierungAsync();
                    continue;
                case "rs":
                    await GuiHelper.RueckwaertsschnittAsync();
                    continue;
                case "vs":
                    await GuiHelper.VorwaertsschnittAsync();
                    continue;
                case "n":
                    // Same call Main uses for a command-line restart, except that the second
                    // argument here is true.
                    await GuiHelper.NeuStartProjectAsync(false, true);
                    continue;
                case "z":
                    GuiHelper.AnzeigeFreiePunkte();
                    continue;
                case "d":
                    await GuiHelper.EingabeVonFestpunktenAsync();
                    continue;
                case "m":
                    await GuiHelper.AnzeigenEinzelnerPunkteAsync();
                    continue;
                case "l":
                    await GuiHelper.LoeschenVonPunktenAsync();
                    continue;
                case "x":
                    await GuiHelper.UmnummerierenVonPunktenAsync();
                    continue;
                case "k":
                    await GuiHelper.KoordinatenverzeichnisAsync();
                    continue;
                case "q":
                    // Closes the project before returning, so the main menu is back with no
                    // project open.
                    GuiHelper.CloseProject();
                    return;
                default:
                    ShowMessage("Ungültige Auswahl.");
                    break;
            }
        }
    }
}
