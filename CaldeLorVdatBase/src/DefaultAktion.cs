/*
 * Base for the list-driven actions of a Projekt. Each action keeps its input as text lines in
 * Inhalt. Execute runs Init (calculator reset plus protocol heading), processes those lines, and
 * always ends with Done, whose epilog lists M0 and the coordinate system. GetAktion builds an
 * action from its name by reflection, and Add appends it to the project's action sequence. The
 * last listed M0 and coordinate system are static, so every action shares them and they persist
 * until Reset is called.
 */
using CaldeLor.Lib.Base;

namespace CaldeLor.Vdat.Base;

public class DefaultAktion
{
    public Projekt Projekt { get; }
    public string Name { get; protected set; }
    public string Beschreibung { get; set; }
    public int Zeile { get; set; }
    public LinkedList<string> Inhalt { get; set; }
    public int Nummer { get; set; }
    public static int Spb { get; set; } = 8;
    public static string DummyValue { get; set; } = "_";
    protected static readonly string _Not_supported = "Diese Funktion erfordert eine Lizenz.";

    /// <summary>
    /// Last M0 and coordinate system written by LstEpilog, compared across all actions so that
    /// unchanged values are not listed again.
    /// </summary>
    static double _M0Letztes;
    static string _KoordinatensystemLetztes = string.Empty;
    /// <summary>
    /// After Reset the next epilog lists again, unless M0 rounds to 0 and the coordinate system is
    /// empty.
    /// </summary>
    public static void Reset()
    {
        _M0Letztes = 0;
        _KoordinatensystemLetztes = string.Empty;
    }

    public DefaultAktion(Projekt projekt)
    {
        this.Projekt = projekt;
        // For example, "KoordinatenverzeichnisAktion" gives the name "Koordinatenverzeichnis".
        this.Name = GetType().Name.Replace("Aktion", string.Empty);
        this.Beschreibung = string.Empty;
        this.Inhalt = new LinkedList<string>();
        // The number exceeds both the action count and the highest point creation number: 4
        // actions and a highest creation number of 7 give 8.
        this.Nummer = 1 + Math.Max(this.Projekt.Aktionsfolge.Aktionen.Count, this.Projekt.Punktverwaltung.MaxErstellungsNummer);
    }

    public void AddKommentarInhalt(string s)
    {
        if (!string.IsNullOrEmpty(s))
        {
            // The "# " prefix marks a comment line, which the subclasses' Execute loops list
            // without the '#'.
            this.Inhalt.AddLast("# " + s);
            this.Projekt.Lst(s);
        }
    }

    protected void LstProlog()
    {
        Projekt.LstCheckSchusterjunge(5);
        Projekt.Lst(string.Empty);
        // Pads the name with dots so "Nr." and the number end at the protocol's line length:
        // LstMaxZeilenlaenge - Spb - 3 + 3 + Spb.
        this.Projekt.Lst(this.Name.PadRight(Projekt.LstMaxZeilenlaenge - Spb - 3, '.') + "Nr." + this.Nummer.ToString().PadLeft(Spb));
        foreach (string s in this.Beschreibung.Split('\n', StringSplitOptions.RemoveEmptyEntries))
        {
            this.Projekt.Lst(s);
        }
    }

    protected void LstEpilog()
    {
        Rechner rechner = this.Projekt.Rechner;
        double m0 = Math.Round(rechner.M0Aktuell, rechner.Wirkstellen);
        // M0 is rounded to the calculator's Wirkstellen first, so differences below that precision
        // do not trigger another listing.
        if (_M0Letztes != m0 || _KoordinatensystemLetztes != rechner.KoordinatensystemAktuell)
        {
            string m0_RFAktuell = rechner.M0_RFAktuell;
            if (!string.IsNullOrEmpty(m0_RFAktuell))
            {
                m0_RFAktuell = "\n" + m0_RFAktuell;
            }
            this.Projekt.Lst($"\nM0={m0}, Koordinatensystem={rechner.KoordinatensystemAktuell}{m0_RFAktuell}");
            _M0Letztes = m0;
            _KoordinatensystemLetztes = rechner.KoordinatensystemAktuell;
        }
    }

    public virtual void Init()
    {
        this.Projekt.Rechner.Init();
        this.Projekt.Rechner.Laengengenauigkeit = this.Projekt.Laengengenauigkeit;
        this.LstProlog();
    }

    public virtual void Done()
    {
        this.LstEpilog();
    }

    public virtual void Execute()
    {
        int zeile = 0;
        try
        {
            Init();
            this.Projekt.Lst("*** nicht implementiert ***");
            foreach (string s in this.Inhalt)
            {
                zeile++;
                this.Projekt.Lst(s);
            }
        }
        catch (Exception e)
        {
            this.Projekt.Lst(e.Message);
            // The reported line is the action's start line plus the number of content lines
            // reached, the failing one included.
            throw new MsgException($"Zeile {this.Zeile + zeile}: {e.Message}");
        }
        finally
        {
            Done();
        }
    }

    public void Add()
    {
        this.Projekt.Aktionsfolge.AddLastAktionen(this);
    }

    public bool TryGetValue(Punkt p, out Punkt foundPunkt)
    {
        return this.Projekt.Punktverwaltung.TryGetValue(p.Nummer, out foundPunkt);
    }

    private static readonly string CurrentNamespace = typeof(DefaultAktion).Namespace;

    public static DefaultAktion GetAktion(string name, Projekt projekt)
    {
        try
        {
            // Only types in this namespace are found, named as the action name followed by
            // "Aktion".
            Type? type = Type.GetType(CurrentNamespace + "." + name + "Aktion");
            if (type != null)
            {
                object? instance = Activator.CreateInstance(type, new object[] { projekt });
                if (instance != null)
                {
                    return (DefaultAktion)instance;
                }
            }
            throw new MsgException("Aktion " + name + " nicht gefunden.");
        }
        catch
        {
            return new DefaultAktion(projekt) { Name = name };
        }
    }

    /// <summary>
    /// A null string gives false.
    /// </summary>
    public static bool IsDummyValue(string? s) => s?.Contains(DummyValue) ?? false;
}
