/*
 * Connects a prompt-based user interface, reached only through ILibIO prompts, printed lines and
 * messages, to the preference store, the open project and a set of surveying computations. The
 * constructor loads the license data and preferences. OpenProject sets the single current project,
 * which the computation dialogs need and read through CurrentProjekt. Each computation dialog
 * creates an action for that project, gathers point numbers and measured values through shared
 * input helpers, hands them to the action to compute and record, and in a finally block adds the
 * recorded content and calls Done. Errors go through HandleException, and LastPnr carries the last
 * typed point number from one prompt to the next across all dialogs.
 */
using System.Diagnostics.CodeAnalysis;
using CaldeLor.Lib.Base;
using CaldeLor.Lib.Interfaces;
using CaldeLor.Lib.TechMath;

namespace CaldeLor.Vdat.Base
{
    public class GuiHelper
    {
        /// <summary>
        /// Null while no project is open; code that must cope with that state reads this field
        /// directly rather than CurrentProjekt, whose getter throws.
        /// </summary>
        private Projekt? _CurrentProjekt;
        public VdatProgInfos VdatProgInfos { get; }
        public PreferenceManager PreferenceManager { get; private set; }
        /// <summary>
        /// The getter throws MsgException when no project is open, so a dialog whose try catches
        /// MsgException shows 'Kein Projekt geöffnet.' instead of failing. The setter is private,
        /// so only OpenProject assigns a project through it.
        /// </summary>
        public Projekt CurrentProjekt
        {
            get
            {
                if (_CurrentProjekt == null)
                {
                    throw new MsgException("Kein Projekt geöffnet.");
                }
                return _CurrentProjekt;
            }
            private set
            {
                _CurrentProjekt = value;
            }
        }
        /// <summary>
        /// Gives an empty string when no project is open or its name is null, so display code can
        /// read it without a check.
        /// </summary>
        public string CurrentProjektname => _CurrentProjekt?.Projektname ?? string.Empty;
        /// <summary>
        /// Prefers the 'LetztesProjekt' preference, which OpenProject writes after a successful
        /// open; a missing or empty preference falls back to VdatProjectDir.
        /// </summary>
        public string LastProjectPath
        {
            get
            {
                String name = (PreferenceManager.TryGetPreference("LetztesProjekt", out Preference pref) ? pref.ValueToString : string.Empty);
                if (!string.IsNullOrEmpty(name))
                {
                    return name;
                }
                return VdatProjectDir;
            }
        }
        public string VdatProjectDir
        {
            get
            {
                // The 'Projektordner' preference can override the folder only on Android; on other
                // systems it is ignored and the 'Projekte' subfolder of ProgramDataDir is used.
                if (OperatingSystem.IsAndroid() && PreferenceManager.TryGetPreference("Projektordner", out Preference pref))
                {
                    return pref.ValueToString;
                }
                return Path.Combine(ProgramDataDir, "Projekte");
            }
        }

        /// <summary>
        /// Set once in the constructor from defaultRootDir and the program name; the license, the
        /// preference file and the default project folder are all located relative to it.
        /// </summary>
        public string ProgramDataDir { get; init; }

        /// <summary>
        /// The steps depend on each other in this order: VdatProgInfos needs ILibIO, ProgramDataDir
        /// needs the program name from VdatProgInfos, and both ReadLic and the PreferenceManager
        /// need ProgramDataDir. RechnerFunktionen receives ILibIO before any preferences are
        /// compiled.
        /// </summary>
        public GuiHelper(ILibIO libIO, string defaultRootDir)
        {
            ILibIO = libIO;
            VdatProgInfos = new(ILibIO);
            ProgramDataDir = Path.Combine(defaultRootDir, VdatProgInfos.ProgramName);
            VdatProgInfos.ReadLic(ProgramDataDir);
            PreferenceManager = new PreferenceManager(ILibIO, VdatProgInfos.ProgramName, "cfg", ProgramDataDir);
            RechnerFunktionen.Init(ILibIO);
            try
            {
                // A false result from Load(false) is reported as a missing preference file rather
                // than as an error. Exceptions while loading are shown, and construction still
                // completes.
                if (PreferenceManager.Load(false))
                {
                    // Called without await, since a constructor cannot await, and only after a
                    // load that reported success.
                    RechnerFunktionen.CompilePreferencesAsync(PreferenceManager);
                }
                else
                {
                    ILibIO.ShowMessage(PreferenceManager.PreferenceFilename + " ist nicht vorhanden.");
                }
            }
            catch (MsgException ex)
            {
                ILibIO.ShowMessage(ex.Message);
            }
            catch (Exception ex)
            {
                ILibIO.ShowMessage("Fehler beim Laden der Einstellungen aufgetreten.", ex);
            }

        }

        /// <summary>
        /// Declared after the constructor but assigned first inside it; every prompt, message and
        /// printed line in this class goes through it.
        /// </summary>
        private ILibIO ILibIO { get; init; }

        /// <summary>
        /// The last non-empty point number typed at any point-number prompt. It is offered as the
        /// default at the next such prompt in every dialog for the life of this instance.
        /// </summary>
        private string LastPnr = string.Empty;

        #region Public Methods

        /// <summary>
        /// A MsgException carries text meant for the user, so only its message is shown and msg is
        /// ignored. Any other exception is shown together with msg, or with a generic text when msg
        /// is null or empty.
        /// </summary>
        private void HandleException(Exception ex, string? msg = null)
        {
            if (ex is MsgException)
            {
                ILibIO.ShowMessage(ex.Message);
            }
            else
            {
                if (string.IsNullOrEmpty(msg))
                {
                    msg = "Ausnahme aufgetreten!";
                }
                ILibIO.ShowMessage(msg, ex);
            }
        }

        /// <summary>
        /// Writes the preference file only when HasChanged is set. A failed save is shown and not
        /// passed on.
        /// </summary>
        public void Quit()
        {
            try
            {
                if (PreferenceManager.HasChanged)
                {
                    PreferenceManager.Save();
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, "Fehler beim Speichern der Einstellungen aufgetreten.");
            }
        }

        /// <summary>
        /// Returns true only when the project was built and opened. An already open project is
        /// reported and left as it is, so the caller must call CloseProject before opening another.
        /// </summary>
        public bool OpenProject(string projektpath)
        {
            bool rc = false;
            try
            {
                if (_CurrentProjekt != null)
                {
                    ILibIO.ShowMessage("Das Projekt '" + CurrentProjekt.Projektpath + "' ist bereits geöffnet.");
                }
                else
                {
                    // Preferences are synchronised first, so the new project is built from
                    // settings that match the saved or externally edited file.
                    CheckPreferences();
                    _CurrentProjekt?.Close();
                    CurrentProjekt = new Projekt(ILibIO, projektpath, PreferenceManager, VdatProgInfos);
                    CurrentProjekt.Open();
                    // rc becomes true right after Open succeeds. An exception from the later
                    // preference or message steps therefore keeps the opened project as current.
                    rc = true;
                    // Makes LastProjectPath offer this path next time. The preference reaches the
                    // file only through a later Save, such as the one in Quit or in
                    // CheckPreferences when HasChanged is set.
                    PreferenceManager.SetPreference(new Preference("LetztesProjekt", projektpath, "Zuletzt geöffnetes Projekt"));
                    ILibIO.ShowMessage("Das Projekt '" + CurrentProjekt.Projektpath + "' wurde geöffnet.");
                }
            }
            catch (Exception ex)
            {
                // A project that failed to open is not kept as the current one.
                if (!rc)
                {
                    _CurrentProjekt = null;
                }
                HandleException(ex, "Fehler beim Öffnen des Projekts " + projektpath + " aufgetreten.");
            }
            return rc;
        }

        /// <summary>
        /// With no project open, the CurrentProjekt getter throws MsgException and only its text is
        /// shown. The finally block clears the project even when Close throws, so a failing close
        /// does not block opening another project.
        /// </summary>
        public void CloseProject()
        {
            try
            {
                CurrentProjekt.Close();
                // Reading CurrentProjekt after Close still works because the field is cleared only
                // in finally.
                ILibIO.ShowMessage("Das Projekt " + CurrentProjekt.Projektpath + " wurde geschlossen.");
            }
            catch (Exception ex)
            {
                HandleException(ex, "Fehler beim Schließen von " + _CurrentProjekt?.Projektpath + " aufgetreten.");
            }
            finally
            {
                _CurrentProjekt = null;
            }
        }

        /// <summary>
        /// ask defaults to true, so the user confirms unless the caller passes false. The open
        /// project cannot be deleted. Paths are compared ignoring case under the current culture,
        /// so 'Proj/A' and 'proj/a' count as the same. With no project open the comparison yields
        /// null, which is not true, so the deletion proceeds.
        /// </summary>
        public async Task DeleteProjectAsync(string projektpath, bool ask = true)
        {
            try
            {
                if (!ask || await ILibIO.AscAsync("Soll das Projekt '" + projektpath + "' wirklich gelöscht werden", "Ja", "Nein"))
                {
                    if (_CurrentProjekt?.Projektpath?.Equals(projektpath, StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        ILibIO.ShowMessage("Das geöffnete Projekt " + projektpath + " kann nicht gelöscht werden.");
                    }
                    else
                    {
                        Projekt.DeleteProject(projektpath);
                        ILibIO.ShowMessage("Das Projekt " + projektpath + " wurde gelöscht.");
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, "Fehler beim Löschen von " + projektpath + " aufgetreten.");
            }
        }

        /// <summary>
        /// Synchronises preferences first so the list matches the file, then prints each preference
        /// with its comment lines above it. A comment 'a\nb' appears as '# a' and '# b'. Comment
        /// lines go through ShowMessage, while the preference itself and the headers go through
        /// PrintLine.
        /// </summary>
        public void EinstellungenAnzeigen()
        {
            try
            {
                CheckPreferences();
                ILibIO.PrintLine("Einstellungen aus " + PreferenceManager.PreferenceFilename + ":");
                foreach (Preference pref in PreferenceManager.EnumPreferences())
                {
                    if (!string.IsNullOrEmpty(pref.Comment))
                    {
                        foreach (var comment in pref.Comment.Split('\n'))
                        {
                            ILibIO.ShowMessage("# " + comment);
                        }
                    }
                    ILibIO.PrintLine($"{pref}\n");
                }
                // The VDAT.cfg and VDAT.lic environment variables are listed on every platform
                // except Android.
                if (!OperatingSystem.IsAndroid())
                {
                    ILibIO.PrintLine("Umgebungsvariablen:");
                    ILibIO.PrintLine("VDAT.cfg=" + Environment.GetEnvironmentVariable("VDAT.cfg"));
                    ILibIO.PrintLine("VDAT.lic=" + Environment.GetEnvironmentVariable("VDAT.lic"));
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// An empty name ends the dialog with no change. For an existing preference, the current
        /// value and comment are offered as the defaults.
        /// </summary>
        public async Task EinstellungenEditierenAsync()
        {
            try
            {
                CheckPreferences();
                String name = await ILibIO.InputAsync("Einstellungsname", "");
                if (!string.IsNullOrEmpty(name))
                {
                    String value = string.Empty;
                    String comment = string.Empty;
                    bool exist;
                    if (exist=PreferenceManager.TryGetPreference(name, out Preference pref))
                    {
                        value = pref.ValueToString;
                        comment = pref.Comment;
                    }
                    value = await ILibIO.InputAsync("Einstellungswert", value);
                    // Deletion is offered only when the value is emptied for a preference that
                    // already exists and the user answers Ja. In every other case the dialog
                    // continues to the comment, and an empty value can then be saved like any
                    // other.
                    if (String.IsNullOrEmpty(value) && exist && await ILibIO.AscAsync("Soll die komplette Einstelllung gelöscht werden", "Ja", "Nein"))
                    {
                        PreferenceManager.RemovePreference(name);
                        ILibIO.ShowMessage("Einstellung " + name + " wurde gelöscht.");
                        return;
                    }
                    comment = await ILibIO.InputMLAsync("Einstellungskommentar", comment);
                    // The !exist test comes first, so pref is read only when the lookup found it.
                    // An unchanged value and comment skip SetPreference entirely.
                    if (!exist || !value.Equals(pref.ValueToString) || !comment.Equals(pref.Comment))
                    {
                        PreferenceManager.SetPreference(new Preference(name, value, comment));
                        ILibIO.ShowMessage("Einstellung " + name + " wurde gespeichert.");
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Unsaved local changes take priority: they are saved, and an external change to the file
        /// is not checked in that call. Only when there are no local changes is an external change
        /// reloaded, clearing first so that the set is rebuilt from the file alone. Both branches
        /// recompile without awaiting.
        /// </summary>
        private void CheckPreferences()
        {
            if (PreferenceManager.HasChanged)
            {
                PreferenceManager.Save();
                RechnerFunktionen.CompilePreferencesAsync(PreferenceManager);
            }
            else if (PreferenceManager.IsExternChanged(true))
            {
                PreferenceManager.ClearPreferences();
                PreferenceManager.Load(false);
                RechnerFunktionen.CompilePreferencesAsync(PreferenceManager);
            }
        }

        /// <summary>
        /// Prints the error text and asks whether the entries so far should be kept. The
        /// computation dialogs clear the action content on a Nein answer, so their finally blocks
        /// then add nothing.
        /// </summary>
        private async Task<Boolean> AskForSaveAsync(String exMsg)
        {
            ILibIO.PrintLine("Es ist ein Fehler aufgetreten:\n" + exMsg + "\n");
            return await ILibIO.AscAsync("Sollen die bisherigen Eingaben gespeichert werden", "Ja", "Nein");
        }

        /// <summary>
        /// Appends ' Abbrechen' to the prompt. A Ja answer throws MsgException 'Vorzeitiger
        /// Abbruch.', so the calling dialog leaves its input loop through its catch block. A Nein
        /// answer returns false and the caller prompts again. Every call in this class uses the
        /// default throwException.
        /// </summary>
        private async Task<Boolean> AskForCancelAsync(String prompt, bool throwException = true)
        {
            Boolean rc = await ILibIO.AscAsync(prompt + " Abbrechen", "Ja", "Nein");
            if (rc && throwException)
            {
                throw new MsgException("Vorzeitiger Abbruch.");
            }
            return rc;
        }

        /// <summary>
        /// Returns the parsed value together with the raw text. Callers can then tell an empty
        /// answer (empty text) from a typed one and still get a usable value.
        /// </summary>
        private async Task<(AccuracyValue, String)> InputAccuracyValueAsync(String prompt, String defaultValue = "", bool obligatory = false)
        {
            String inputPunkt;
            AccuracyValue avPunkt;
            // Repeats until the input is empty or parses; the two breaks are the only ways out.
            while (true)
            {
                inputPunkt = await ILibIO.InputAsync(prompt, defaultValue);
                if (string.IsNullOrEmpty(inputPunkt))
                {
                    // Empty input falls back to defaultValue parsed as a double with accuracy 0,
                    // or to AccuracyValue.Null when the default is empty or not a number. Example:
                    // prompt 'Zenit' with default '100' and Enter gives AccuracyValue(100, 0) and
                    // the text ''.
                    avPunkt = double.TryParse(defaultValue, out double dPunkt) ? new AccuracyValue(dPunkt, 0) : AccuracyValue.Null;
                    // obligatory only fills the returned text from the fallback value, so a
                    // protocol entry still gets a value. It does not force the user to type
                    // anything.
                    if (obligatory)
                    {
                        inputPunkt = avPunkt.ToString();
                    }
                    break;
                }

                try
                {
                    avPunkt = new AccuracyValue(inputPunkt);
                    break;
                }
                catch (MsgException)
                {
                    // AccuracyValue reports an unreadable number as MsgException, which only
                    // repeats the prompt. Other exceptions propagate to the caller.
                    ILibIO.ShowMessage("Ungültige Eingabe!");
                }
            }
            return (avPunkt, inputPunkt);
        }

        /// <summary>
        /// Asks Rechts before Hoch, both without a default, so an empty answer gives
        /// AccuracyValue.Null for that axis. The raw texts are returned for the protocol.
        /// </summary>
        private async Task<(Coordinate, String, String)> KoordinateneingabeAsync()
        {
            (AccuracyValue rechts, String inputRechts) = await InputAccuracyValueAsync("Rechts");
            (AccuracyValue hoch, String inputHoch) = await InputAccuracyValueAsync("Hoch");
            return (new Coordinate(rechts, hoch), inputRechts, inputHoch);
        }

        /// <summary>
        /// Offers LastPnr as the default. An empty answer returns false with
        /// DefaultAktion.DummyValue as the number and leaves LastPnr unchanged, so callers that
        /// read only Item2 get DummyValue when nothing was typed.
        /// </summary>
        private async Task<(bool, String)> PunktnummereingabeAsync(String prompt= "Punkt")
        {
            var inputPunkt = await ILibIO.InputAsync(prompt, LastPnr);
            if (String.IsNullOrEmpty(inputPunkt))
            {
                return (false, DefaultAktion.DummyValue);
            }
            LastPnr = inputPunkt;
            return (true, inputPunkt);
        }

        /// <summary>
        /// MemberNotNullWhen tells the compiler that Punkt is not null whenever Eingegeben is true.
        /// This lets the dialogs use .Punkt after checking Eingegeben without a further null check.
        /// A default instance has Punkt null and so reports that no point was entered.
        /// </summary>
        public readonly struct PunktEingegeben
        {
            [MemberNotNullWhen(true, nameof(Punkt))]
            public bool Eingegeben => (Punkt != null);
            public Punkt? Punkt { get; init; }
        }

        /// <summary>
        /// Accepts only points that already exist. The number is wrapped in a Punkt and looked up
        /// through the action; an unknown number shows a message and prompts again. Empty input is
        /// the only way out without a point. A found point is printed before it is returned.
        /// </summary>
        private async Task<PunktEingegeben> PunkteingabeAsync(DefaultAktion aktion, String prompt="Punkt")
        {
            while (true)
            {
                (bool eingegeben, String pnr) = await PunktnummereingabeAsync(prompt);
                if (!eingegeben)
                {
                    return new PunktEingegeben() { Punkt = null };
                }
                if(aktion.TryGetValue(new Punkt(pnr), out Punkt? punkt))
                {
                    ILibIO.PrintLine(punkt.ToString());
                    return new PunktEingegeben() { Punkt = punkt };
                }
                ILibIO.ShowMessage("Punkt " + pnr + " nicht gefunden");
            }
        }

        /// <summary>
        /// Decides how a computed point is stored. An unused number returns true with option ohne.
        /// For a number already in use the user chooses: 1 asks for a new number and checks it
        /// again with the same coordinate, 2 returns true with mittel, 3 returns true with neu, and
        /// 4 returns false with ohne. The returned Punkt may carry a different number than the one
        /// passed in.
        /// </summary>
        private async Task<(bool, Punkt, BerechnungsAktion.Option)> NeuerPunktAsync(DefaultAktion aktion, Punkt punkt)
        {
            bool rc = false;
            BerechnungsAktion.Option option = BerechnungsAktion.Option.ohne;
            while (true)
            {
                if (aktion.TryGetValue(punkt, out Punkt? oldPunkt))
                {
                    ILibIO.ShowMessage($"{oldPunkt} vorhanden.");
                    String input;
                    while(true)
                    {
                        input = await ILibIO.InputAsync("andere PNr=(1), P mitteln=(2), P Neu=(3), P nicht speichern=(4), Differenz (Enter)");
                        // Only a single character from 1 to 4 leaves the menu. Any other answer,
                        // such as '12' or an empty one, prints the old-minus-new coordinate
                        // difference and asks again.
                        if(input.Length == 1 && "1234".Contains(input))
                        {
                            break;
                        }
                        var differenz = oldPunkt.Koordinate - punkt.Koordinate;
                        ILibIO.PrintLine("Differenz " + differenz.ToString(Punkt.Koordinatengenauigkeit, Punkt.BreiteKoordinate));
                    }
                    switch (input)
                    {
                        case "1":
                        {
                            var (eingegeben, pnr) = await PunktnummereingabeAsync();
                            punkt = new Punkt(pnr, punkt.Koordinate);
                            // continue restarts the outer loop, so the new number is checked for
                            // existence again. The breaks in cases 2 to 4 only leave the switch,
                            // and the outer break below then ends the loop.
                            continue;
                        }
                        case "2":
                        {
                            option = BerechnungsAktion.Option.mittel;
                            rc = true;
                            break;
                        }
                        case "3":
                        {
                            option = BerechnungsAktion.Option.neu;
                            rc = true;
                            break;
                        }
                        case "4":
                        {
                            option = BerechnungsAktion.Option.ohne;
                            rc = false;
                            break;
                        }
                    }
                }
                else
                {
                    option = BerechnungsAktion.Option.ohne;
                    rc = true;
                }
                break;
            }
            return (rc, punkt, option);
        }

        /// <summary>
        /// The computations build their step from CurrentProjekt before their try, so a missing
        /// project is reported here and the computation does not start.
        /// </summary>
        private bool IstProjektGeoeffnet()
        {
            if (_CurrentProjekt == null)
            {
                ILibIO.ShowMessage("Kein Projekt geöffnet.");
            }
            return _CurrentProjekt != null;
        }

        /// <summary>
        /// The action is created before try so that catch and finally can reach its Inhalt. The
        /// flow is: description, start point, Init, Anlegemaß, end point, then the computed end
        /// measure offered as the default, then new points from Hoch and Rechts until an empty
        /// number is entered.
        /// </summary>
        public async Task KleinpunktberechnungAsync()
        {
            if (!IstProjektGeoeffnet())
            {
                return;
            }
            KleinpunktberechnungAktion aktion = new(CurrentProjekt);
            try
            {
                aktion.Beschreibung = await ILibIO.InputMLAsync("Beschreibung");
                var punktAeingegeben = await PunkteingabeAsync(aktion, "Anfangspunkt");
                if (punktAeingegeben.Eingegeben)
                {
                    var punktA = punktAeingegeben.Punkt;
                    // Init runs only after a start point was entered; an empty first answer skips
                    // every later step.
                    aktion.Init();
                    (AccuracyValue anlMass, String inputAnlMass) = await InputAccuracyValueAsync("Anlegemaß");
                    aktion.AddInhalt(punktA.Nummer, inputAnlMass);
                    var punkteEeingegeben = await PunkteingabeAsync(aktion, "Endpunkt");
                    if (!punkteEeingegeben.Eingegeben)
                    {
                        // A start point without an end point is an error. The MsgException goes to
                        // catch, where any recorded content is offered for saving.
                        throw new MsgException("Endpunkt erforderlich");
                    }
                    var punktE = punkteEeingegeben.Punkt;
                    AccuracyValue endMass = aktion.BerechneAEMass(punktA, punktE, anlMass);
                    (AccuracyValue endMassGem, String inputEndMass) = await InputAccuracyValueAsync("Endmaß", endMass.ToString(CurrentProjekt.Koordinatengenauigkeit));
                    aktion.AddInhalt(punktE.Nummer, inputEndMass);
                    // The computed end measure was offered as the default. Accepting it with Enter
                    // leaves inputEndMass empty, so null is passed and the parameters are computed
                    // without a measured end. A typed value is passed as the measured end measure.
                    aktion.BerechneParameter(String.IsNullOrEmpty(inputEndMass) ? null : endMassGem);
                    while (true)
                    {
                        (bool pnerc, String pnr) = await PunktnummereingabeAsync("Neupunkt");
                        if (!pnerc)
                        {
                            break;
                        }
                        (AccuracyValue hoch, String inputHoch) = await InputAccuracyValueAsync("Hoch", "", true);
                        (AccuracyValue rechts, String inputRechts) = await InputAccuracyValueAsync("Rechts");
                        // Hoch is obligatory, so even an empty answer puts a value text into the
                        // protocol. Rechts may stay empty and is then AccuracyValue.Null.
                        Punkt neuPunkt = new Punkt(pnr, aktion.BerechneNeuPunktKoordinate(rechts, hoch));
                        (var speichern, neuPunkt, var option) = await NeuerPunktAsync(aktion, neuPunkt);
                        // Choosing 4 in NeuerPunktAsync returns false, so the point is neither
                        // logged nor saved.
                        if (speichern)
                        {
                            aktion.AddInhalt(neuPunkt.Nummer, inputHoch, inputRechts, option);
                            aktion.SaveNeuPunkt(neuPunkt, option);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // With recorded content, the error text is shown and the user decides; Nein clears
                // Inhalt, so finally adds nothing. Without content, the error goes to
                // HandleException. A cancel through AskForCancelAsync also arrives here as a
                // MsgException.
                if (aktion.Inhalt.Count > 0)
                {
                    if (!await AskForSaveAsync(ex.Message))
                    {
                        aktion.Inhalt.Clear();
                    }
                }
                else
                {
                    HandleException(ex);
                }
            }
            finally
            {
                // Runs after success, after an error and after an early return. Recorded content
                // is added to the project once, and Done is called in every case.
                if (aktion.Inhalt.Count > 0)
                {
                    aktion.Add();
                }
                aktion.Done();
            }
        }

        /// <summary>
        /// Points are entered as a series of closed partial areas. The first point of each area is
        /// its start point, and each later point gets a span and a radius. Entering the start point
        /// again closes and logs the area, and the next point opens a new one. Example: 1, 2, 3, 1
        /// closes the first area; then 5, 6, 7 and Enter closes the second back to 5 automatically.
        /// </summary>
        public async Task FlaechenberechnungAsync()
        {
            if (!IstProjektGeoeffnet())
            {
                return;
            }
            FlaechenberechnungAktion aktion = new(CurrentProjekt);
            try
            {
                aktion.Beschreibung = await ILibIO.InputMLAsync("Beschreibung");
                bool first = true;
                int teilFlaeche = 0;
                while (true)
                {
                    var punktEeingegeben = await PunkteingabeAsync(aktion);
                    if (!punktEeingegeben.Eingegeben)
                    {
                        break;
                    }
                    var punkt = punktEeingegeben.Punkt;
                    if (first)
                    {
                        // Init runs once, for the first partial area. Each later area instead gets
                        // a description line, with 'Teilfläche 2', 'Teilfläche 3' and so on
                        // offered as the default.
                        if (++teilFlaeche == 1)
                        {
                            aktion.Init();
                        }
                        else
                        {
                            aktion.AddKommentarInhalt(await ILibIO.InputAsync("Beschreibung", $"Teilfläche {teilFlaeche}"));
                        }
                        aktion.AddInhalt(punkt.Nummer);
                        aktion.AddStartpunkt(punkt);
                        first = false;
                    }
                    else
                    {
                        AccuracyValue spanneBer = aktion.AddFolgepunkt(punkt);
                        (AccuracyValue spanneGem, String spanne) = await InputAccuracyValueAsync("Spanne", spanneBer.ToString(CurrentProjekt.Koordinatengenauigkeit));
                        (AccuracyValue radius, String inputRadius) = await InputAccuracyValueAsync("Radius");
                        aktion.AddInhalt(punkt.Nummer, spanne, inputRadius);
                        // Accepting the computed span with Enter passes null, the same as the end
                        // measure in the line-based dialogs. A radius left empty is
                        // AccuracyValue.Null.
                        aktion.BerechneParameter(punkt, String.IsNullOrEmpty(spanne) ? null : spanneGem, radius);
                        if (aktion.Startpunkt.Equals(punkt))
                        {
                            aktion.ProtokolliereTeilflaeche();
                            first = true;
                        }
                    }
                }
                // An area still open at the end is closed back to its start point without asking
                // for span or radius, and is then logged. The total is logged in both cases.
                if (!first)
                {
                    ILibIO.ShowMessage("Automatischer Flächenschluss.");
                    aktion.AddFolgepunkt(aktion.Startpunkt);
                    aktion.AddInhalt(aktion.Startpunkt.Nummer);
                    aktion.BerechneParameter(aktion.Startpunkt);
                    aktion.ProtokolliereTeilflaeche();
                }
                aktion.ProtokolliereFlaechensumme();
            }
            catch (Exception ex)
            {
                if (aktion.Inhalt.Count > 0)
                {
                    if (!await AskForSaveAsync(ex.Message))
                    {
                        aktion.Inhalt.Clear();
                    }
                }
                else
                {
                    HandleException(ex);
                }
            }
            finally
            {
                if (aktion.Inhalt.Count > 0)
                {
                    aktion.Add();
                }
                aktion.Done();
            }
        }

        /// <summary>
        /// Collects two lines, each defined by start and end point with measures, plus an optional
        /// shift: a point the line passes through, a rotation angle and a distance. Init runs only
        /// for the first line. An empty start point for either line returns at once, and finally
        /// still adds any content recorded so far.
        /// </summary>
        public async Task GeradenschnittAsync()
        {
            if (!IstProjektGeoeffnet())
            {
                return;
            }
            GeradenschnittAktion aktion = new(CurrentProjekt);
            try
            {
                aktion.Beschreibung = await ILibIO.InputMLAsync("Beschreibung");
                for (int i = 0; i <= 1; i++)
                {
                    ILibIO.PrintLine($"Gerade {i + 1}");
                    var punktAeingegeben = await PunkteingabeAsync(aktion, "Anfangspunkt");
                    if (punktAeingegeben.Eingegeben)
                    {
                        var punktA = punktAeingegeben.Punkt;
                        if (i == 0)
                        {
                            aktion.Init();
                        }
                        (AccuracyValue anlMass, String inputAnlMass) = await InputAccuracyValueAsync("Anlegemaß");
                        aktion.AddInhalt(punktA.Nummer, inputAnlMass);
                        var punkteEeingegeben = await PunkteingabeAsync(aktion, "Endpunkt");
                        if (!punkteEeingegeben.Eingegeben)
                        {
                            throw new MsgException("Endpunkt erforderlich");
                        }
                        var punktE = punkteEeingegeben.Punkt;
                        AccuracyValue endMassBer = aktion.BerechneAEMass(punktA, punktE, anlMass);
                        (AccuracyValue endMassGem, String inputEgem) = await InputAccuracyValueAsync("Endmaß", endMassBer.ToString(CurrentProjekt.Koordinatengenauigkeit));
                        aktion.AddInhalt(punktE.Nummer, inputEgem);
                        var drehpunkteingegeben = await PunkteingabeAsync(aktion, "Durch Punkt");
                        // 'Durch Punkt' may be left empty; Punkt is then null, and the later calls
                        // receive null.
                        var punktD = drehpunkteingegeben.Punkt;
                        (AccuracyValue drehwinkel, String inputDrehwinkel) = await InputAccuracyValueAsync("Drehwinkel");
                        (AccuracyValue abstand, String inputAbstand) = await InputAccuracyValueAsync("Im Abstand");
                        aktion.BerechneParameter(String.IsNullOrEmpty(inputEgem) ? null : endMassGem);
                        // The shift is logged only when a point was given or the angle or distance
                        // differs from 0. SetGeradeDurchDrehAbstand is called for every line
                        // either way, and the index i tells the two lines apart.
                        if (punktD != null || drehwinkel != 0 || abstand != 0)
                        {
                            aktion.AddInhalt(punktD?.Nummer, inputDrehwinkel, inputAbstand);
                            aktion.ProtokolliereDurchDrehAbstand(punktD, drehwinkel, abstand);
                        }
                        aktion.SetGeradeDurchDrehAbstand(i, punktD, drehwinkel, abstand);
                    }
                    else
                    {
                        return;
                    }
                }
                // Only the first computed coordinate is offered as a new point. An empty list
                // shows only a message.
                var neupunkte = aktion.BerechneNeuPunktKoordinate();
                if (neupunkte.Count > 0)
                {
                    var (pnerc, pnr) = await PunktnummereingabeAsync("Neupunkt");
                    if (pnerc)
                    {
                        Punkt neuPunkt = new Punkt(pnr, neupunkte[0]);
                        var (erg, ergPunkt, ergOption) = await NeuerPunktAsync(aktion, neuPunkt);
                        if (erg)
                        {
                            aktion.AddInhalt(ergPunkt.Nummer, ergOption);
                            aktion.SaveNeuPunkt(ergPunkt, ergOption);
                        }
                    }
                }
                else
                {
                    ILibIO.ShowMessage("Der Schnittpunkt konnte nicht berechnet werden.");
                }
            }
            catch (Exception ex)
            {
                if (aktion.Inhalt.Count > 0)
                {
                    if (!await AskForSaveAsync(ex.Message))
                    {
                        aktion.Inhalt.Clear();
                    }
                }
                else
                {
                    HandleException(ex);
                }
            }
            finally
            {
                if (aktion.Inhalt.Count > 0)
                {
                    aktion.Add();
                }
                aktion.Done();
            }
        }

        /// <summary>
        /// Uses the same line setup as the other line-based dialogs. Afterwards each existing point
        /// entered is only logged as transformed onto the line; no point goes through
        /// NeuerPunktAsync here.
        /// </summary>
        public async Task UmformungAufMessungslinieAsync()
        {
            if (!IstProjektGeoeffnet())
            {
                return;
            }
            UmformungAufMessungslinieAktion aktion = new(CurrentProjekt);
            try
            {
                aktion.Beschreibung = await ILibIO.InputMLAsync("Beschreibung");
                var punktAeingegeben = await PunkteingabeAsync(aktion, "Anfangspunkt");
                if (punktAeingegeben.Eingegeben)
                {
                    var punktA = punktAeingegeben.Punkt;
                    aktion.Init();
                    (AccuracyValue anlMass, String inputAnlMass) = await InputAccuracyValueAsync("Anlegemaß");
                    aktion.AddInhalt(punktA.Nummer, inputAnlMass);
                    var punkteEeingegeben = await PunkteingabeAsync(aktion, "Endpunkt");
                    if (!punkteEeingegeben.Eingegeben)
                    {
                        throw new MsgException("Endpunkt erforderlich");
                    }
                    var punktE = punkteEeingegeben.Punkt;
                    AccuracyValue endMassBer = aktion.BerechneAEMass(punktA, punktE, anlMass);
                    (AccuracyValue endMassGem, String inputEndmass) = await InputAccuracyValueAsync("Endmaß", endMassBer.ToString(CurrentProjekt.Koordinatengenauigkeit));
                    aktion.AddInhalt(punktE.Nummer, inputEndmass);
                    aktion.BerechneParameter(String.IsNullOrEmpty(inputEndmass) ? null : endMassGem);
                    while (true)
                    {
                        var punkteingegeben = await PunkteingabeAsync(aktion, "Umformungspunkt");
                        if(!punkteingegeben.Eingegeben)
                        {
                            break;
                        }
                        var punkt = punkteingegeben.Punkt;
                        aktion.AddInhalt(punkt.Nummer);
                        aktion.ProtokolliereUmgeformtenPunkt(punkt);
                    }
                }
            }
            catch (Exception ex)
            {
                if (aktion.Inhalt.Count > 0)
                {
                    if (!await AskForSaveAsync(ex.Message))
                    {
                        aktion.Inhalt.Clear();
                    }
                }
                else
                {
                    HandleException(ex);
                }
            }
            finally
            {
                if (aktion.Inhalt.Count > 0)
                {
                    aktion.Add();
                }
                aktion.Done();
            }
        }

        /// <summary>
        /// Identical points are entered in pairs, old system first and then new. A pair counts only
        /// when both of its points are entered, and Init runs with the first complete pair.
        /// </summary>
        public async Task KoordinatentransformationAsync()
        {
            if (!IstProjektGeoeffnet())
            {
                return;
            }
            KoordinatentransformationAktion aktion = new(CurrentProjekt);
            try
            {
                aktion.Beschreibung = await ILibIO.InputMLAsync("Beschreibung");
                int identCount = 0;
                while (true)
                {
                    var identEingegeben = await PunkteingabeAsync(aktion, $"Ident.Punkt Alt({identCount + 1})");
                    if (identEingegeben.Eingegeben)
                    {
                        Punkt punktIA = identEingegeben.Punkt;
                        identEingegeben = await PunkteingabeAsync(aktion, $"Ident.Punkt Neu({identCount + 1})");
                        if (identEingegeben.Eingegeben)
                        {
                            Punkt punktIN = identEingegeben.Punkt;
                            if (++identCount == 1)
                            {
                                aktion.Init();
                            }
                            aktion.AddInhalt(punktIA.Nummer, punktIN.Nummer, BerechnungsAktion.Option.ohne);
                            aktion.AddIdentischePunkte(punktIA, punktIN);
                        }
                    }
                    // Reached when either prompt of a pair was left empty. With at least 2 pairs,
                    // pair entry ends. With fewer, the user is asked to cancel, and Nein starts
                    // the pair again at the same count.
                    if (!identEingegeben.Eingegeben)
                    {
                        if (identCount >= 2)
                        {
                            break;
                        }
                        await AskForCancelAsync("Mindestens 2 identische Punkte erforderlich.");
                    }
                }
                int param;
                // Accepts only 3 or 4, with 4 offered as the default; any text that does not parse
                // to one of them repeats the prompt.
                while (!int.TryParse(await ILibIO.InputAsync("Parameter (3/4)", "4"), out param) || (param != 4 && param != 3))
                {
                    ILibIO.ShowMessage("Erwarte Parameter (3/4).");
                }
                aktion.AddInhalt(param);
                aktion.BerechneParameter(param);
                while (true)
                {
                    var punktEeingegeben = await PunkteingabeAsync(aktion, "Punkt Alt");
                    if (!punktEeingegeben.Eingegeben)
                    {
                        break;
                    }
                    var punkt = punktEeingegeben.Punkt;

                    // The entered flag of the number prompt is not checked here, so an empty
                    // answer makes DefaultAktion.DummyValue the new number.
                    Punkt neuPunkt = new(
                      (await PunktnummereingabeAsync("Punkt Neu")).Item2,
                      aktion.BerechneNeuPunktKoordinate(punkt.Koordinate)
                      );
                    var (erg, ergPunkt, ergOption) = await NeuerPunktAsync(aktion, neuPunkt);
                    if (erg)
                    {
                        aktion.AddInhalt(punkt.Nummer, ergPunkt.Nummer, ergOption);
                        // SaveNeuPunkt receives both the old-system point and the transformed
                        // point.
                        aktion.SaveNeuPunkt(punkt, ergPunkt, ergOption);
                    }
                }
            }
            catch (Exception ex)
            {
                if (aktion.Inhalt.Count > 0)
                {
                    if (!await AskForSaveAsync(ex.Message))
                    {
                        aktion.Inhalt.Clear();
                    }
                }
                else
                {
                    HandleException(ex);
                }
            }
            finally
            {
                if (aktion.Inhalt.Count > 0)
                {
                    aktion.Add();
                }
                aktion.Done();
            }
        }

        /// <summary>
        /// A station setup from start point A towards end point E. The direction to E is
        /// obligatory, the slope distance defaults to the computed distance A-E, and the zenith
        /// angle defaults to 100.
        /// </summary>
        public async Task PolaraufnahmeAsync()
        {
            if (!IstProjektGeoeffnet())
            {
                return;
            }
            PolaraufnahmeAktion aktion = new(CurrentProjekt);
            try
            {
                aktion.Beschreibung = await ILibIO.InputMLAsync("Beschreibung");
                var punktAeingegeben = await PunkteingabeAsync(aktion, "Anfangspunkt");
                if (punktAeingegeben.Eingegeben)
                {
                    var punktA = punktAeingegeben.Punkt;
                    var punktEeingegeben = await PunkteingabeAsync(aktion, "Endpunkt");
                    if (punktEeingegeben.Eingegeben)
                    {
                        var punktE = punktEeingegeben.Punkt;
                        aktion.Init();
                        (AccuracyValue anri, String inputAnri) = await InputAccuracyValueAsync("Anschlussrichtung", obligatory: true);
                        AccuracyValue sstrBer = aktion.BerechneAEMass(punktA, punktE, AccuracyValue.Null);
                        (AccuracyValue sstr, String inputSStr) = await InputAccuracyValueAsync("S-Str", sstrBer.ToString(CurrentProjekt.Koordinatengenauigkeit));
                        (AccuracyValue zenit, String inputZenit) = await InputAccuracyValueAsync("Zenit", "100");
                        aktion.AddInhalt(punktA.Nummer, null, null, null, BerechnungsAktion.Option.ohne);
                        // Orientation only: when S-Str was accepted with Enter and the zenith
                        // stayed at 100, no distance is recorded and nulls are passed. Typing a
                        // value for S-Str, or a zenith such as '99.8', takes the other branch with
                        // the measured values.
                        if (String.IsNullOrEmpty(inputSStr) && zenit == 100)
                        {
                            aktion.AddInhalt(punktE.Nummer, inputAnri, null, null, BerechnungsAktion.Option.ohne);
                            aktion.BerechneParameter(punktA, punktE, anri, null, null);
                        }
                        else
                        {
                            aktion.AddInhalt(punktE.Nummer, inputAnri, inputSStr, inputZenit, BerechnungsAktion.Option.ohne);
                            aktion.BerechneParameter(punktA, punktE, anri, sstr, zenit);
                        }
                        while (true)
                        {
                            (bool pnerc, String pnr) = await PunktnummereingabeAsync("Neupunkt");
                            if (!pnerc)
                            {
                                break;
                            }
                            (AccuracyValue rtg, String inputRtg) = await InputAccuracyValueAsync("Richtung", "", true);
                            (sstr, inputSStr) = await InputAccuracyValueAsync("S-Str", "", true);
                            (zenit, inputZenit) = await InputAccuracyValueAsync("Zenit", "100");
                            // Each new point needs a direction and a slope distance, while the
                            // zenith defaults to 100. The coordinate is computed from the
                            // parameters set above.
                            Punkt neuPunkt = new Punkt(pnr, aktion.BerechneNeuPunktKoordinate(rtg, sstr, zenit));
                            (var speichern, neuPunkt, var option) = await NeuerPunktAsync(aktion, neuPunkt);
                            if (speichern)
                            {
                                aktion.AddInhalt(neuPunkt.Nummer, inputRtg, inputSStr, inputZenit, option);
                                aktion.SaveNeuPunkt(neuPunkt, option);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (aktion.Inhalt.Count > 0)
                {
                    if (!await AskForSaveAsync(ex.Message))
                    {
                        aktion.Inhalt.Clear();
                    }
                }
                else
                {
                    HandleException(ex);
                }
            }
            finally
            {
                if (aktion.Inhalt.Count > 0)
                {
                    aktion.Add();
                }
                aktion.Done();
            }
        }

        /// <summary>
        /// The station setup matches PolaraufnahmeAsync. Afterwards existing points are entered and
        /// logged for stakeout, and no new points are computed here.
        /// </summary>
        public async Task PolarabsteckungAsync()
        {
            if (!IstProjektGeoeffnet())
            {
                return;
            }
            PolarabsteckungAktion aktion = new(CurrentProjekt);
            try
            {
                aktion.Beschreibung = await ILibIO.InputMLAsync("Beschreibung");
                var punktAEin = await PunkteingabeAsync(aktion, "Anfangspunkt");
                if (punktAEin.Eingegeben)
                {
                    var punktA = punktAEin.Punkt;
                    var punktEEin = await PunkteingabeAsync(aktion, "Endpunkt");
                    if (punktEEin.Eingegeben)
                    {
                        var punktE = punktEEin.Punkt;
                        aktion.Init();
                        (AccuracyValue anri, String inputAnri) = await InputAccuracyValueAsync("Anschlussrichtung", obligatory: true);
                        AccuracyValue sstrBer = aktion.BerechneAEMass(punktA, punktE, AccuracyValue.Null);
                        (AccuracyValue sstr, String inputSStr) = await InputAccuracyValueAsync("S-Str", sstrBer.ToString(CurrentProjekt.Koordinatengenauigkeit));
                        (AccuracyValue zenit, String inputZenit) = await InputAccuracyValueAsync("Zenit", "100");
                        aktion.AddInhalt(punktA.Nummer, null, null, null, BerechnungsAktion.Option.ohne);
                        if (String.IsNullOrEmpty(inputSStr) && zenit == 100)
                        {
                            aktion.AddInhalt(punktE.Nummer, inputAnri, null, null, BerechnungsAktion.Option.ohne);
                            aktion.BerechneParameter(punktA, punktE, anri, null, null);
                        }
                        else
                        {
                            aktion.AddInhalt(punktE.Nummer, inputAnri, inputSStr, inputZenit, BerechnungsAktion.Option.ohne);
                            aktion.BerechneParameter(punktA, punktE, anri, sstr, zenit);
                        }
                        while (true)
                        {
                            var punkteingegeben = await PunkteingabeAsync(aktion, "Abst. Punkt");
                            if (!punkteingegeben.Eingegeben)
                            {
                                break;
                            }
                            var punkt = punkteingegeben.Punkt;
                            aktion.AddInhalt(punkt.Nummer, null, null, null, BerechnungsAktion.Option.ohne);
                            aktion.ProtokolliereAbsteckPunkt(punkt);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (aktion.Inhalt.Count > 0)
                {
                    if (!await AskForSaveAsync(ex.Message))
                    {
                        aktion.Inhalt.Clear();
                    }
                }
                else
                {
                    HandleException(ex);
                }
            }
            finally
            {
                if (aktion.Inhalt.Count > 0)
                {
                    aktion.Add();
                }
                aktion.Done();
            }
        }

        /// <summary>
        /// After the line A-E, each new point is computed from its two distances to A and E, both
        /// obligatory. The user also states on which side of A-E the point lies.
        /// </summary>
        public async Task BogenschlagAsync()
        {
            if (!IstProjektGeoeffnet())
            {
                return;
            }
            BogenschlagAktion aktion = new(CurrentProjekt);
            try
            {
                aktion.Beschreibung = await ILibIO.InputMLAsync("Beschreibung");
                var punktAeingegeben = await PunkteingabeAsync(aktion, "Anfangspunkt");
                if (punktAeingegeben.Eingegeben)
                {
                    var punktA = punktAeingegeben.Punkt;
                    aktion.Init();
                    (AccuracyValue anlMass, String inputAnlMass) = await InputAccuracyValueAsync("Anlegemaß");
                    aktion.AddInhalt(punktA.Nummer, inputAnlMass);
                    var punkteEeingegeben = await PunkteingabeAsync(aktion, "Endpunkt");
                    if (!punkteEeingegeben.Eingegeben)
                    {
                        throw new MsgException("Endpunkt erforderlich");
                    }
                    var punktE = punkteEeingegeben.Punkt;
                    AccuracyValue endMass = aktion.BerechneAEMass(punktA, punktE, anlMass);
                    (AccuracyValue endMassGem, String inputEndMass) = await InputAccuracyValueAsync("Endmaß", endMass.ToString(CurrentProjekt.Koordinatengenauigkeit));
                    aktion.AddInhalt(punktE.Nummer, inputEndMass);
                    aktion.BerechneParameter(String.IsNullOrEmpty(inputEndMass) ? null : endMassGem);
                    while (true)
                    {
                        (bool pnerc, String pnr) = await PunktnummereingabeAsync("Neupunkt");
                        if (!pnerc)
                        {
                            break;
                        }
                        (AccuracyValue san, String inputSAN) = await InputAccuracyValueAsync("Strecke A-N", "", true);
                        (AccuracyValue sen, String inputSEN) = await InputAccuracyValueAsync("Strecke E-N", "", true);
                        // Ja means right of A-E, so links becomes false; Nein gives true.
                        var links = !await ILibIO.AscAsync("Liegt der Neupunkt rechts von A-E", "Ja", "Nein");
                        // Only the first coordinate of the result is used. An empty list shows a
                        // message, and the loop asks for the next point.
                        List<Coordinate> neupunkte = aktion.BerechneNeuPunktKoordinate(san, sen, links);
                        if (neupunkte.Count > 0)
                        {
                            Punkt neuPunkt = new Punkt(pnr, neupunkte[0]);
                            var (erg, ergPunkt, ergOption) = await NeuerPunktAsync(aktion, neuPunkt);
                            if (erg)
                            {
                                aktion.AddInhalt(ergPunkt.Nummer, inputSAN, inputSEN, links, ergOption);
                                aktion.SaveNeuPunkt(ergPunkt, ergOption);
                            }
                        }
                        else
                        {
                            ILibIO.ShowMessage("Der Schnittpunkt konnte nicht berechnet werden.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (aktion.Inhalt.Count > 0)
                {
                    if (!await AskForSaveAsync(ex.Message))
                    {
                        aktion.Inhalt.Clear();
                    }
                }
                else
                {
                    HandleException(ex);
                }
            }
            finally
            {
                if (aktion.Inhalt.Count > 0)
                {
                    aktion.Add();
                }
                aktion.Done();
            }
        }

        /// <summary>
        /// Intersects the line A-E with a circle around an existing centre point, using an
        /// obligatory radius. A missing end point or centre point throws MsgException.
        /// </summary>
        public async Task SchnittKreisGeradeAsync()
        {
            if (!IstProjektGeoeffnet())
            {
                return;
            }
            SchnittKreisGeradeAktion aktion = new(CurrentProjekt);
            try
            {
                aktion.Beschreibung = await ILibIO.InputMLAsync("Beschreibung");
                var punktAeingegeben = await PunkteingabeAsync(aktion, "Anfangspunkt");
                if (punktAeingegeben.Eingegeben)
                {
                    var punktA = punktAeingegeben.Punkt;
                    aktion.Init();
                    (AccuracyValue anlMass, String inputAnlMass) = await InputAccuracyValueAsync("Anlegemaß");
                    aktion.AddInhalt(punktA.Nummer, inputAnlMass);
                    var punkteEeingegeben = await PunkteingabeAsync(aktion, "Endpunkt");
                    if (!punkteEeingegeben.Eingegeben)
                    {
                        throw new MsgException("Endpunkt erforderlich");
                    }
                    var punktE = punkteEeingegeben.Punkt;
                    AccuracyValue endMass = aktion.BerechneAEMass(punktA, punktE, anlMass);
                    (AccuracyValue endMassGem, String inputEndMass) = await InputAccuracyValueAsync("Endmaß", endMass.ToString(CurrentProjekt.Koordinatengenauigkeit));
                    aktion.AddInhalt(punktE.Nummer, inputEndMass);
                    aktion.BerechneParameter(String.IsNullOrEmpty(inputEndMass) ? null : endMassGem);
                    var punktkmEeingegeben = await PunkteingabeAsync(aktion, "Kreismittelpunkt");
                    if (!punktkmEeingegeben.Eingegeben)
                    {
                        throw new MsgException("Kreismittelpunkt erforderlich");
                    }
                    var punktKM = punktkmEeingegeben.Punkt;
                    (AccuracyValue radius, String inputRadius) = await InputAccuracyValueAsync("Radius", "", true);
                    aktion.AddInhalt(punktKM.Nummer, inputRadius);
                    // Results come sorted by their AccuracyValue key. Each is offered in that
                    // order with a running number and its key in the prompt, and the same number
                    // and key are passed to SaveNeuPunkt.
                    SortedList<AccuracyValue, Coordinate> neupunkte = aktion.BerechneNeuPunkteKoordinate(punktKM, radius);
                    if (neupunkte.Count > 0)
                    {
                        int anzN = 0;
                        foreach (KeyValuePair<AccuracyValue, Coordinate> nps in neupunkte)
                        {
                            // The entered flag is not checked, so Enter makes
                            // DefaultAktion.DummyValue the number.
                            Punkt neuPunkt = new Punkt((await PunktnummereingabeAsync($"Neupunkt {++anzN} bei {nps.Key.ToString(CurrentProjekt.Koordinatengenauigkeit)}")).Item2, nps.Value);
                            var (erg, ergPunkt, ergOption) = await NeuerPunktAsync(aktion, neuPunkt);
                            if (erg)
                            {
                                aktion.AddInhalt(ergPunkt.Nummer, ergOption);
                                aktion.SaveNeuPunkt(ergPunkt, ergOption, anzN, nps.Key);
                            }
                        }
                    }
                    else
                    {
                        ILibIO.ShowMessage("Es konnten keine Schnittpunkte berechnet werden.");
                    }
                }
            }
            catch (Exception ex)
            {
                if (aktion.Inhalt.Count > 0)
                {
                    if (!await AskForSaveAsync(ex.Message))
                    {
                        aktion.Inhalt.Clear();
                    }
                }
                else
                {
                    HandleException(ex);
                }
            }
            finally
            {
                if (aktion.Inhalt.Count > 0)
                {
                    aktion.Add();
                }
                aktion.Done();
            }
        }

        /// <summary>
        /// A traverse begins at start point A, with far target AF used for orientation. Each
        /// further leg takes a break angle and a horizontal distance. The loop ends on an empty
        /// number, or on a leg with an empty distance that closes onto an existing far target.
        /// </summary>
        public async Task PolygonzugAsync()
        {
            if (!IstProjektGeoeffnet())
            {
                return;
            }
            PolygonzugAktion aktion = new(CurrentProjekt);
            try
            {
                aktion.Beschreibung = await ILibIO.InputMLAsync("Beschreibung");
                var punktAFEin = await PunkteingabeAsync(aktion, "Anfangspunkt Fernziel");
                if (punktAFEin.Eingegeben)
                {
                    var punktAF = punktAFEin.Punkt;
                    var punktAEin = await PunkteingabeAsync(aktion, "Anfangspunkt");
                    if (punktAEin.Eingegeben)
                    {
                        var punktA = punktAEin.Punkt;
                        aktion.Init();
                        aktion.AddInhalt(punktAF.Nummer, null, null, BerechnungsAktion.Option.ohne);
                        aktion.AddInhalt(punktA.Nummer, null, null, BerechnungsAktion.Option.ohne);
                        aktion.BerechneParameter(punktAF, punktA);
                        while (true)
                        {
                            (bool pnerc, String pnr) = await PunktnummereingabeAsync("Neu- oder Endpunkt [Fernziel]");
                            if (!pnerc)
                            {
                                break;
                            }
                            // Only the number is known here; whether the point must already exist
                            // depends on the distance answer below.
                            var neuPunkt = new Punkt(pnr);
                            (AccuracyValue brechungswinkel, String inputB) = await InputAccuracyValueAsync("Brechungswinkel");
                            (AccuracyValue hstr, String inputS) = await InputAccuracyValueAsync("Horizontalstrecke (Leere Eingabe bei Fernziel)");
                            // An empty distance marks the closing far target: the point must
                            // already exist, the traverse is closed with the break angle there,
                            // and the loop ends. An unknown number shows a message and asks again.
                            if (String.IsNullOrEmpty(inputS))
                            {
                                if (!aktion.TryGetValue(neuPunkt, out neuPunkt))
                                {
                                    ILibIO.ShowMessage("Punkt " + pnr + " ist nicht vorhanden.");
                                    continue;
                                }
                                aktion.AddInhalt(neuPunkt.Nummer, inputB, null, BerechnungsAktion.Option.ohne);
                                aktion.BerechnePolygonzug(neuPunkt, brechungswinkel);
                                break;
                            }
                            neuPunkt = new(pnr, aktion.BerechneNeuPunktKoordinate(brechungswinkel, hstr));
                            (_, neuPunkt, var option) = await NeuerPunktAsync(aktion, neuPunkt);
                            aktion.AddInhalt(neuPunkt.Nummer, inputB, inputS, option);
                            // New points are only cached inside the loop. SaveNeuPunkte stores
                            // them after the loop ends, so an exception inside the loop skips that
                            // call.
                            aktion.CacheNeuPunktParameter(neuPunkt, option, brechungswinkel, hstr);
                        }
                        aktion.SaveNeuPunkte();
                    }
                }
            }
            catch (Exception ex)
            {
                if (aktion.Inhalt.Count > 0)
                {
                    if (!await AskForSaveAsync(ex.Message))
                    {
                        aktion.Inhalt.Clear();
                    }
                }
                else
                {
                    HandleException(ex);
                }
            }
            finally
            {
                if (aktion.Inhalt.Count > 0)
                {
                    aktion.Add();
                }
                aktion.Done();
            }
        }

        /// <summary>
        /// Needs at least two connection points, each with an obligatory direction and slope
        /// distance and a zenith that defaults to 100. After the choice of 3 or 4 parameters, the
        /// station point is computed and offered as a new point.
        /// </summary>
        public async Task FreieStationierungAsync()
        {
            if (!IstProjektGeoeffnet())
            {
                return;
            }
            FreieStationierungAktion aktion = new(CurrentProjekt);
            try
            {
                aktion.Beschreibung = await ILibIO.InputMLAsync("Beschreibung");
                int anschCount = 0;
                while (true)
                {
                    var punktAeingegeben = await PunkteingabeAsync(aktion, $"Anschlusspunkt ({anschCount + 1})");
                    if (punktAeingegeben.Eingegeben)
                    {
                        var punktA = punktAeingegeben.Punkt;
                        // Init runs with the first connection point entered.
                        if (++anschCount == 1)
                        {
                            aktion.Init();
                        }
                        (AccuracyValue anri, String inputAnri) = await InputAccuracyValueAsync("Anschlussrichtung", obligatory: true);
                        (AccuracyValue sstr, String inputSStr) = await InputAccuracyValueAsync("S-Str", obligatory: true);
                        (AccuracyValue zenit, String inputZenit) = await InputAccuracyValueAsync("Zenit", "100");
                        aktion.AddInhalt(punktA.Nummer, inputAnri, inputSStr, inputZenit, BerechnungsAktion.Option.ohne);
                        aktion.AddAnschlussPunkt(punktA, anri, sstr, zenit);
                    }
                    else
                    {
                        // With fewer than two points, the user is asked to cancel; Nein continues
                        // collecting points.
                        if (anschCount >= 2)
                        {
                            break;
                        }
                        await AskForCancelAsync("Mindestens 2 Anschlusspunkte erforderlich.");
                    }
                }
                int param;
                while (!int.TryParse(await ILibIO.InputAsync("Parameter (3/4)", "4"), out param) || (param != 4 && param != 3))
                {
                    ILibIO.ShowMessage("Erwarte Parameter (3/4).");
                }
                aktion.AddInhalt(param);
                aktion.BerechneParameter(param);
                // The entered flag is not checked; the station coordinate is offered under
                // whatever number results.
                var punktSTPin = await PunktnummereingabeAsync("Standpunkt");
                var punktSTPnr = punktSTPin.Item2;
                Punkt punktSTP = new Punkt(punktSTPnr, aktion.GetStandpunktKoordinate());
                var (erg, ergPunkt, ergOption) = await NeuerPunktAsync(aktion, punktSTP);
                if (erg)
                {
                    aktion.AddInhalt(ergPunkt.Nummer, null, null, null, ergOption);
                    aktion.SaveStandpunkt(ergPunkt, ergOption);
                }
                while (true)
                {
                    (bool pnerc, String punktNeuPnr) = await PunktnummereingabeAsync("Punkt");
                    if (!pnerc)
                    {
                        break;
                    }
                    (AccuracyValue richt, String inputRich) = await InputAccuracyValueAsync("Richtung (Leere Eingabe für Absteckung) ");
                    // An empty direction switches this entry to staking out an existing point.
                    // That point is logged rather than computed, and the loop asks for the next
                    // point.
                    if (String.IsNullOrEmpty(inputRich))
                    {
                        Punkt punktAbs = new(punktNeuPnr);
                        if (!aktion.TryGetValue(punktAbs, out punktAbs))
                        {
                            ILibIO.ShowMessage("Punkt " + punktNeuPnr + " ist nicht vorhanden.");
                            continue;
                        }

                        aktion.AddInhalt(punktAbs.Nummer, null, null, null, BerechnungsAktion.Option.ohne);
                        aktion.ProtokolliereAbsteckPunkt(punktAbs);
                        continue;
                    }
                    (AccuracyValue sstr, String inputSStr) = await InputAccuracyValueAsync("S-Str", "", true);
                    (AccuracyValue zenit, String inputZenit) = await InputAccuracyValueAsync("Zenit", "100");
                    Punkt punktNeuPunkt = new(punktNeuPnr, aktion.BerechneNeuPunktKoordinate(richt, sstr, zenit));
                    (var speichern, punktNeuPunkt, var option) = await NeuerPunktAsync(aktion, punktNeuPunkt);
                    if (speichern)
                    {
                        aktion.AddInhalt(punktNeuPunkt.Nummer, inputRich, inputSStr, inputZenit, option);
                        aktion.SaveNeuPunkt(punktNeuPunkt, option);
                    }
                }
            }
            catch (Exception ex)
            {
                if (aktion.Inhalt.Count > 0)
                {
                    if (!await AskForSaveAsync(ex.Message))
                    {
                        aktion.Inhalt.Clear();
                    }
                }
                else
                {
                    HandleException(ex);
                }
            }
            finally
            {
                if (aktion.Inhalt.Count > 0)
                {
                    aktion.Add();
                }
                aktion.Done();
            }
        }

        /// <summary>
        /// Collects exactly three connection points with directions, and the loop ends as soon as
        /// the third is entered. An empty answer asks the user to cancel, and Nein asks for the
        /// same point again.
        /// </summary>
        public async Task RueckwaertsschnittAsync()
        {
            if (!IstProjektGeoeffnet())
            {
                return;
            }
            RueckwaertsschnittAktion aktion = new(CurrentProjekt);
            try
            {
                int anschCount = 0;
                aktion.Beschreibung = await ILibIO.InputMLAsync("Beschreibung");
                while (anschCount < 3)
                {
                    var punktAeingegeben = await PunkteingabeAsync(aktion, $"Anschlusspunkt ({anschCount + 1})");
                    if (punktAeingegeben.Eingegeben)
                    {
                        var punktA = punktAeingegeben.Punkt;
                        if (anschCount == 0)
                        {
                            aktion.Init();
                        }
                        (AccuracyValue anri, String inputAnri) = await InputAccuracyValueAsync($"Anschlussrichtung ({anschCount + 1})", obligatory: true);
                        aktion.AddInhalt(punktA.Nummer, inputAnri, BerechnungsAktion.Option.ohne);
                        // anschCount++ passes the value before incrementing, so the points get
                        // indexes 0, 1 and 2 before the count reaches 3.
                        aktion.AddAnschlussPunkt(anschCount++, punktA, anri);
                    }
                    else
                    {
                        await AskForCancelAsync("3 Anschlusspunkte erforderlich.");
                    }
                }
                // The station number is asked before the coordinate is computed, so it is asked
                // even when the computation returns no result.
                String pnr = (await PunktnummereingabeAsync("Standpunkt")).Item2;
                List<Coordinate> stpKoordinate = aktion.BerechneStandpunktKoordinate();
                if (stpKoordinate.Count > 0)
                {
                    Punkt punktSTP = new Punkt(pnr, stpKoordinate[0]);
                    var (erg, ergPunkt, ergOption) = await NeuerPunktAsync(aktion, punktSTP);
                    if (erg)
                    {
                        aktion.AddInhalt(ergPunkt.Nummer, null, ergOption);
                        aktion.SaveStandpunkt(ergPunkt, ergOption);
                    }
                }
                else
                {
                    ILibIO.ShowMessage("Der Standpunkt konnte nicht berechnet werden.");
                }
            }
            catch (Exception ex)
            {
                if (aktion.Inhalt.Count > 0)
                {
                    if (!await AskForSaveAsync(ex.Message))
                    {
                        aktion.Inhalt.Clear();
                    }
                }
                else
                {
                    HandleException(ex);
                }
            }
            finally
            {
                if (aktion.Inhalt.Count > 0)
                {
                    aktion.Add();
                }
                aktion.Done();
            }
        }

        /// <summary>
        /// Collects two stations, each with a far target and an obligatory direction. If either
        /// point of a pair is left empty, the user is asked to cancel and Nein repeats that pair.
        /// Each new point is then computed from one direction at each station.
        /// </summary>
        public async Task VorwaertsschnittAsync()
        {
            if (!IstProjektGeoeffnet())
            {
                return;
            }
            VorwaertsschnittAktion aktion = new(CurrentProjekt);
            try
            {
                int anschCount = 0;
                aktion.Beschreibung = await ILibIO.InputMLAsync("Beschreibung");
                while (anschCount < 2)
                {
                    var punkteEin = await PunkteingabeAsync(aktion, $"Standpunkt ({anschCount + 1})");
                    if (punkteEin.Eingegeben)
                    {
                        var punktA = punkteEin.Punkt;
                        punkteEin = await PunkteingabeAsync(aktion, $"Fernziel ({anschCount + 1})");
                        if (punkteEin.Eingegeben)
                        {
                            var punktE = punkteEin.Punkt;
                            if (anschCount == 0)
                            {
                                aktion.Init();
                            }
                            (AccuracyValue anri, String inputAnri) = await InputAccuracyValueAsync($"Anschlussrichtung ({anschCount + 1})", obligatory: true);
                            aktion.AddInhalt(punktA.Nummer, null, null, BerechnungsAktion.Option.ohne);
                            aktion.AddInhalt(punktE.Nummer, inputAnri, null, BerechnungsAktion.Option.ohne);
                            // The post-increment gives the pairs indexes 0 and 1.
                            aktion.AddAnschlussPunkt(anschCount++, punktA, punktE, anri);
                        }
                    }
                    if (!punkteEin.Eingegeben)
                    {
                        await AskForCancelAsync("2 Standpunkte und 2 Fernziele erforderlich.");
                    }
                }
                aktion.BerechneParameter();
                while (true)
                {
                    (bool pnerc, String pnr) = await PunktnummereingabeAsync("Neupunkt");
                    if (!pnerc)
                    {
                        break;
                    }
                    (AccuracyValue richt1, String inputRich1) = await InputAccuracyValueAsync("Richtung (1)", "", obligatory: true);
                    (AccuracyValue richt2, String inputRich2) = await InputAccuracyValueAsync("Richtung (2)", "", obligatory: true);
                    // Only the first coordinate is used. No result shows a message, and the next
                    // new point is asked for.
                    List<Coordinate> neupunkte = aktion.BerechneNeuPunktKoordinate(richt1, richt2);
                    if (neupunkte.Count > 0)
                    {
                        Punkt punktNeuPunkt = new Punkt(pnr, neupunkte[0]);
                        var (erg, ergPunkt, ergOption) = await NeuerPunktAsync(aktion, punktNeuPunkt);
                        if (erg)
                        {
                            aktion.AddInhalt(ergPunkt.Nummer, inputRich1, inputRich2, ergOption);
                            aktion.SaveNeuPunkt(ergPunkt, ergOption);
                        }
                    }
                    else
                    {
                        ILibIO.ShowMessage("Der Standpunkt konnte nicht berechnet werden.");
                    }
                }
            }
            catch (Exception ex)
            {
                if (aktion.Inhalt.Count > 0)
                {
                    if (!await AskForSaveAsync(ex.Message))
                    {
                        aktion.Inhalt.Clear();
                    }
                }
                else
                {
                    HandleException(ex);
                }
            }
            finally
            {
                if (aktion.Inhalt.Count > 0)
                {
                    aktion.Add();
                }
                aktion.Done();
            }
        }

        /// <summary>
        /// ask defaults to false, so no confirmation is asked unless the caller requests it. With
        /// asynchron set, NeuStart runs on a thread-pool task through Task.Run and is awaited;
        /// otherwise it runs on the caller's thread. With no project open, the getter's
        /// MsgException text is shown.
        /// </summary>
        public async Task NeuStartProjectAsync(bool asynchron = true, bool ask = false)
        {
            DateTime dtStart = DateTime.Now;
            try
            {
                if (!ask || await ILibIO.AscAsync("Soll das Projekt neu aufgesetzt werden", "Ja", "Nein"))
                {
                    if (asynchron)
                    {
                        await Task.Run(() => CurrentProjekt.NeuStart());
                    }
                    else
                    {
                        CurrentProjekt.NeuStart();
                    }
                    ILibIO.ShowMessage("Das Projekt " + CurrentProjekt.Projektname + " wurde neu gestartet.");
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, "Fehler beim NeuStart aufgetreten.");
                // The return does not skip finally, so the duration is still shown after the error
                // message, just as after success or a Nein answer.
                return;
            }
            finally
            {
                ILibIO.ShowMessage($"Dauer: {DateTime.Now.Subtract(dtStart)}");
            }
        }

        /// <summary>
        /// A positive MaxPunktanzahl is a limit: 500 with 120 points in the project prints '380
        /// Punkt(e) frei'. Zero or less prints that there is no limit.
        /// </summary>
        public void AnzeigeFreiePunkte()
        {
            if (!IstProjektGeoeffnet())
            {
                return;
            }
            Projekt prj = CurrentProjekt;
            if (VdatProgInfos.MaxPunktanzahl > 0)
            {
                ILibIO.PrintLine($"{VdatProgInfos.MaxPunktanzahl - prj.PunkteCount} Punkt(e) frei");
            }
            else
            {
                ILibIO.PrintLine("Ohne Beschränkung.");
            }

        }

        /// <summary>
        /// Enters points with typed coordinates. The action is created inside try, so with no
        /// project open the CurrentProjekt getter throws MsgException and only its text is shown.
        /// There is no finally block: Add and Done run only when the loop ends normally with
        /// content, and an exception skips both.
        /// </summary>
        public async Task EingabeVonFestpunktenAsync()
        {
            try
            {
                EingabeVonFestpunktenAktion aktion = new(CurrentProjekt);
                aktion.Beschreibung = await ILibIO.InputMLAsync("Beschreibung");
                bool first = true;
                while (true)
                {
                    var punktPnreingegeben = await PunktnummereingabeAsync();
                    if (!punktPnreingegeben.Item1)
                    {
                        break;
                    }

                    var punktPnr = punktPnreingegeben.Item2;
                    (Coordinate punktKoord, string inputRechts, string inputHoch) = await KoordinateneingabeAsync();

                    Punkt punkt = new(punktPnr, punktKoord);
                    var (eingegeben, neuPunkt, ergOption) = await NeuerPunktAsync(aktion, punkt);
                    if (eingegeben)
                    {
                        aktion.AddInhalt(neuPunkt.Nummer, inputRechts, inputHoch, ergOption);
                        // Init runs with the first point that is to be stored, after that point's
                        // AddInhalt call. Points declined in NeuerPunktAsync neither add content
                        // nor trigger Init.
                        if (first)
                        {
                            first = false;
                            aktion.Init();
                        }
                        aktion.SaveNeuPunkt(neuPunkt, ergOption);
                    }
                }
                if (aktion.Inhalt.Count > 0)
                {
                    aktion.Add();
                    aktion.Done();
                }
            }
            catch (MsgException ex)
            {
                ILibIO.ShowMessage(ex.Message);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Only displays points. PunkteingabeAsync prints each point found and repeats on unknown
        /// numbers, and an empty answer ends the loop. With no project open, the getter's
        /// MsgException is shown.
        /// </summary>
        public async Task AnzeigenEinzelnerPunkteAsync()
        {
            try
            {
                DefaultAktion aktion = new(CurrentProjekt);
                PunktEingegeben punktEingegeben;
                do
                {
                    punktEingegeben = await PunkteingabeAsync(aktion, "Punkt");
                } while (punktEingegeben.Eingegeben);
            }
            catch (MsgException ex)
            {
                ILibIO.ShowMessage(ex.Message);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Each existing point is deleted only after a Ja answer; Init runs before the first
        /// confirmed deletion.
        /// </summary>
        public async Task LoeschenVonPunktenAsync()
        {
            if (!IstProjektGeoeffnet())
            {
                return;
            }
            LoeschenVonPunktenAktion aktion = new(CurrentProjekt);
            try
            {
                bool first = true;
                aktion.Beschreibung = await ILibIO.InputMLAsync("Beschreibung");
                while (true)
                {
                    var punktEEin = await PunkteingabeAsync(aktion, "Punkt");
                    if (!punktEEin.Eingegeben)
                    {
                        break;
                    }
                    var punkt = punktEEin.Punkt;
                    if (await ILibIO.AscAsync($"Soll der Punkt {punkt} wirklich gelöscht werden", "Ja", "Nein"))
                    {
                        if (first)
                        {
                            first = false;
                            aktion.Init();
                        }
                        aktion.AddInhalt(punkt.Nummer);
                        aktion.DeletePunkt(punkt);
                    }
                }
            }
            catch (Exception ex)
            {
                if (aktion.Inhalt.Count > 0)
                {
                    if (!await AskForSaveAsync(ex.Message))
                    {
                        aktion.Inhalt.Clear();
                    }
                }
                else
                {
                    HandleException(ex);
                }
            }
            finally
            {
                if (aktion.Inhalt.Count > 0)
                {
                    aktion.Add();
                }
                aktion.Done();
            }
        }

        /// <summary>
        /// Asks for a new number for each existing point. An empty new number skips that point and
        /// moves on to the next one.
        /// </summary>
        public async Task UmnummerierenVonPunktenAsync()
        {
            try
            {
                UmnummerierenVonPunktenAktion aktion = new(CurrentProjekt);
                aktion.Beschreibung = await ILibIO.InputMLAsync("Beschreibung");
                bool first = true;
                while (true)
                {
                    var punktEEin = await PunkteingabeAsync(aktion, "Punkt");
                    if (!punktEEin.Eingegeben)
                    {
                        break;
                    }
                    var punktAlt = punktEEin.Punkt;
                    bool abgebrochen;
                    do
                    {
                        var (eingegeben, pnr) = await PunktnummereingabeAsync("Neue Punktnummer");
                        abgebrochen = !eingegeben;
                        if (abgebrochen)
                        {
                            break;
                        }
                        Punkt neuPunkt = new Punkt(pnr);
                        if (aktion.TryGetValue(neuPunkt, out neuPunkt))
                        {
                            ILibIO.ShowMessage($"Punkt {neuPunkt} bereits vorhanden.");
                            // The number is already in use. continue jumps to the loop test, which
                            // is still true because abgebrochen is false, so the new number is
                            // asked again.
                            continue;
                        }
                        if (first)
                        {
                            first = false;
                            aktion.Init();
                        }
                        aktion.AddInhalt(punktAlt.Nummer, neuPunkt.Nummer);
                        aktion.RenamePunkt(punktAlt, neuPunkt.Nummer);
                        break;
                    } while (!abgebrochen);
                }
                // Add and Done run only after a normal end with content; an exception skips both.
                if (aktion.Inhalt.Count > 0)
                {
                    aktion.Add();
                    aktion.Done();
                }
            }
            catch (MsgException ex)
            {
                ILibIO.ShowMessage(ex.Message);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Asks only for a description; Execute then produces the listing, and Add records it. With
        /// no project open, the getter's MsgException text is shown.
        /// </summary>
        public async Task KoordinatenverzeichnisAsync()
        {
            try
            {
                KoordinatenverzeichnisAktion aktion = new(CurrentProjekt);
                aktion.Beschreibung = await ILibIO.InputMLAsync("Beschreibung");
                aktion.Execute();
                aktion.Add();
            }
            catch (MsgException ex)
            {
                ILibIO.ShowMessage(ex.Message);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Errors are shown and an empty string is returned, so callers always receive a string.
        /// With no project open, the text shown is 'Kein Projekt geöffnet.'.
        /// </summary>
        public async Task<String> ReadLstAsync()
        {
            try
            {
                return await CurrentProjekt.ReadAllLstAsync();
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return String.Empty;
            }
        }

        /// <summary>
        /// Behaves like ReadLstAsync: errors are shown and an empty string is returned.
        /// </summary>
        public async Task<String> ReadAktionenAsync()
        {
            try
            {
                return await CurrentProjekt.ReadAllAktionenAsync();
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return String.Empty;
            }
        }

        /// <summary>
        /// Failures, including having no open project, are shown and not passed on, so the caller
        /// cannot tell from the call whether the write succeeded.
        /// </summary>
        public async Task WriteAktionenAsync(String filecontent)
        {
            try
            {
                await CurrentProjekt.WriteAllAktionenAsync(filecontent);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
        #endregion Public Methods

    }
}
