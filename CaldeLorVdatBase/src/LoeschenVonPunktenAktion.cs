/*
 * Deletes the points named one per content line, looking each up by point number; "#" lines are
 * listed as comments. Deleting needs the license. Any failure is listed and rethrown with its
 * content line number, and the epilog still follows.
 */
using CaldeLor.Lib.Base;

namespace CaldeLor.Vdat.Base;

public class LoeschenVonPunktenAktion : DefaultAktion
{
    public LoeschenVonPunktenAktion(Projekt projekt) : base(projekt)
    {
    }

    public void AddInhalt(string pnr)
    {
        this.Inhalt.AddLast(pnr.PadLeft(Punkt.BreitePunktnummer));
    }

    public void DeletePunkt(Punkt punkt)
    {
        if (!VdatProgInfos.HatLizenz)
        {
            throw new MsgException(_Not_supported);
        }
        // There are three outcomes: the point is removed and listed; it is still present after a
        // failed removal, which aborts; or it is already gone, which is only listed.
        if (this.Projekt.Punktverwaltung.RemovePunkt(punkt))
        {
            this.Projekt.Lst($"Punkt {punkt} wurde gelöscht.");
        }
        else if (this.Projekt.Punktverwaltung.TryGetValue(punkt, out _))
        {
            throw new MsgException($"Punkt {punkt} konnte nicht gelöscht werden.");
        }
        else
        {
            this.Projekt.Lst($"Der zu löschende Punkt {punkt} wurde nicht gefunden.");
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
                // Only an empty line is rejected; a number that is not found is skipped without a
                // protocol line.
                if (string.IsNullOrEmpty(s))
                {
                    throw new MsgException("Erwarte Pkt.");
                }
                if (this.Projekt.Punktverwaltung.TryGetValue(s, out var refPunkt))
                {
                    this.DeletePunkt(refPunkt);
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
