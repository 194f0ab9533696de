/*
 * Renumbers points from content lines that hold the old and new number, which AddInhalt writes as
 * two columns of the point number width. Renaming needs the license. The new point keeps the old
 * coordinate and takes this action's number as its creation number. A missing old point is only
 * listed, while a malformed line or a failed rename aborts and is rethrown with the content line
 * number.
 */
using System.Text;
using CaldeLor.Lib.Base;

namespace CaldeLor.Vdat.Base;

public class UmnummerierenVonPunktenAktion : DefaultAktion
{
    public UmnummerierenVonPunktenAktion(Projekt projekt) : base(projekt)
    {
    }

    public void AddInhalt(string oldPktnr, string newPnr)
    {
        var sb = new StringBuilder();
        sb.Append(oldPktnr.PadLeft(Punkt.BreitePunktnummer));
        sb.Append(' ');
        sb.Append(newPnr.PadLeft(Punkt.BreitePunktnummer));
        this.Inhalt.AddLast(sb.ToString());
    }

    public void RenamePunkt(Punkt punkt, string newPnr)
    {
        if (!VdatProgInfos.HatLizenz)
        {
            throw new MsgException(_Not_supported);
        }
        // Because the creation number becomes this action's Nummer, the coordinate directory shows
        // which action produced the new number.
        var newPunkt = new Punkt(newPnr, punkt.Koordinate) { ErstellungsNummer = this.Nummer };
        if (this.Projekt.Punktverwaltung.RenamePunkt(punkt, newPunkt))
        {
            // The creation number listed here is the old point's.
            this.Projekt.Lst($"Punkt {punkt} ({punkt.ErstellungsNummer}) wurde in {newPnr} umnummeriert.");
        }
        else
        {
            throw new MsgException($"Punkt {punkt} konnte nicht in {newPnr} umnummeriert werden.");
        }
    }

    public override void Execute()
    {
        int line = 0;
        try
        {
            Init();
            foreach (string s in this.Inhalt)
            {
                line++;
                if (s.StartsWith('#'))
                {
                    this.Projekt.Lst(s.TrimStart('#').Trim());
                    continue;
                }
                string[] args = s.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
                // Fields after the new number are ignored.
                if (args.Length <= 1)
                {
                    throw new MsgException("Erwarte A-Pkt N-Pkt.");
                }
                if (!this.Projekt.Punktverwaltung.TryGetValue(args[0], out Punkt? refPunkt))
                {
                    this.Projekt.Lst("Punkt " + args[0] + " ist nicht vorhanden.");
                }
                else
                {
                    this.RenamePunkt(refPunkt, args[1]);
                }
            }
        }
        catch (Exception e)
        {
            this.Projekt.Lst(e.Message);
            throw new MsgException($"{e.Message} Zeile {this.Zeile + line}");
        }
        finally
        {
            this.Done();
        }
    }
}
