namespace CaldeLor.Vdat.Base;

using CaldeLor.Lib.Base;
using CaldeLor.Lib.TechMath;

/// <summary>
/// Eingabe von Festpunkten aus einer Liste zum Protokoll.
/// </summary>
public class EingabeVonFestpunktenAktion(Projekt projekt) : BerechnungsAktion(projekt) {

	/// <summary>
	/// Abschluss der Aktion.
	/// </summary>
	public override void Done() {
	}

	/// <summary>
	/// Berechnungselement hinzufügen
	/// </summary>
	/// <param name="pnr">FP-Pkt</param>
	/// <param name="rechts">Richtung Rechts</param>
	/// <param name="hoch">Hoch</param>
	/// <param name="option">Wie mit diesem Punkt umgehen</param>
	public void AddInhalt(string pnr, string rechts, string hoch, BerechnungsAktion.Option option = Option.ohne) {
		string s = $"{pnr.PadLeft(Punkt.BreitePunktnummer)} {rechts.PadLeft(Punkt.BreiteKoordinate)} {hoch.PadLeft(Punkt.BreiteKoordinate)}";
		if (option != Option.ohne) {
			s += $" {option}";
		}
		Inhalt.AddLast(s);
	}

	/// <summary>
	/// Speichert Punkt und protokolliert
	/// </summary>
	/// <param name="p"></param>
	/// <param name="option"></param>
	/// <exception cref="MsgException"></exception>
	public void SaveNeuPunkt(Punkt p, Option option = Option.ohne) {
		Projekt.Lst(NeuPunkt(p, option));
	}

	/// <summary>
	/// Führe die Aktionen aus
	/// </summary>
	public override void Execute() {
		int zeile = 0;
		try {
			Init();
			foreach (string l in Inhalt) {
				zeile++;
				if (l.StartsWith('#')) {
					Projekt.Lst(l.TrimStart('#').Trim());
				} else {
					string[] f = l.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
					if (f.Length > 2) {
						// Columns: number, Rechts, Hoch; a fourth column may choose neu or mittel,
						// anything else counts as ohne.
						Punkt fpunkt = new(f[0], f[1], f[2]);
						Option option = f.Length > 3 ? GetOption(f[3].ToLower()) : Option.ohne;
						SaveNeuPunkt(fpunkt, option);
					} else {
						// Fewer than three fields ends the whole action with an error.
						throw new MsgException("Erwarte Punktnummer Rechts Hoch [mittel/neu].");
					}
				}
			}
		} catch (Exception ex) {
			Projekt.Lst(ex.Message);
			// Zeile is where the action's '@' line sits and zeile counts content lines, so the sum
			// points at the failing file line when no empty lines were skipped on load.
			throw new MsgException("Zeile " + (Zeile + zeile) + ": " + ex.Message);
		} finally {
			// Runs even when an error occurred.
			Done();
		}
	}
}
