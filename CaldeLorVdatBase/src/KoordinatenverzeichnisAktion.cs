/*
 * Lists every point of the project as a table of number, easting, northing and creation number. A
 * fresh page starts whenever a new non-empty numbering district begins or a page is full. Each
 * page repeats the district line and the column heading.
 */
using CaldeLor.Lib.Base;

namespace CaldeLor.Vdat.Base;

public class KoordinatenverzeichnisAktion : DefaultAktion
{
    public KoordinatenverzeichnisAktion(Projekt projekt) : base(projekt)
    {
    }

    public override void Execute()
    {
        try
        {
            this.Projekt.LstNeueSeite();
            this.Init();
            Punktverwaltung punkte = this.Projekt.Punktverwaltung;
            // Rows per page are the page lines minus 3 heading lines, rounded down to whole tens:
            // 60 lines give (60 - 3) / 10 * 10 = 50. Fewer than 13 lines, zero or negative among
            // them, leave no whole ten of rows and mean no page breaks.
            int zeilenProSeite = this.Projekt.LstZeilenProSeite < 13 ? int.MaxValue : (this.Projekt.LstZeilenProSeite - 3) / 10 * 10;
            int irow = 0;
            // neueSeite means the page has no heading yet; it is true only before the first point,
            // whose page was already started before Init.
            bool neueSeite = true;
            string lastNummerBez = string.Empty;
            bool bez = false;
            string currNummerBez;
            foreach (Punkt punkt in punkte.EnumPunkte())
            {
                currNummerBez = punkt.Nummerierungsbezirk;
                // bez requests a heading when the district changes; points without a district keep
                // the previous district.
                if (!string.IsNullOrEmpty(currNummerBez) && !lastNummerBez.Equals(currNummerBez))
                {
                    lastNummerBez = currNummerBez;
                    bez = true;
                }
                // Short-circuiting means irow only counts while no heading is due. After a heading
                // irow restarts at 0, so with 50 rows per page the 51st point after the heading
                // opens a new page.
                if (neueSeite || bez || ((++irow) % zeilenProSeite) == 0)
                {
                    if (!neueSeite)
                    {
                        this.Projekt.LstNeueSeite();
                    }
                    if (!string.IsNullOrEmpty(lastNummerBez))
                    {
                        this.Projekt.Lst(string.Empty);
                        // Right-aligns the district text to the table width: the three column
                        // widths plus Spb plus three separating spaces.
                        this.Projekt.Lst(("Nummerierungsbezirk: " + lastNummerBez).PadLeft(Punkt.BreitePunktnummer + 2 * Punkt.BreiteKoordinate + Spb + 3));
                        this.Projekt.Lst(string.Empty);
                    }
                    bez = neueSeite = false;
                    this.Projekt.Lst($"{"Punktnummer".PadLeft(Punkt.BreitePunktnummer)} {"Rechts".PadLeft(Punkt.BreiteKoordinate)} {"Hoch".PadLeft(Punkt.BreiteKoordinate)} {"Nr.".PadLeft(Spb)}");
                    this.Projekt.Lst("".PadLeft(Punkt.BreitePunktnummer + 2 * Punkt.BreiteKoordinate + Spb + 3, '-'));
                    irow = 0;
                }
                this.Projekt.Lst($"{punkt} {punkt.ErstellungsNummer.ToString().PadLeft(Spb)}");
            }
            // Closes the last page only if at least one point was listed.
            if (!neueSeite)
            {
                this.Projekt.LstNeueSeite();
            }
        }
        catch (Exception e)
        {
            this.Projekt.Lst(e.Message);
            // Only the start line is reported, since this action reads no content lines.
            throw new MsgException($"Zeile {this.Zeile}: {e.Message}");
        }
        finally
        {
            this.Done();
        }
    }
}
