namespace CaldeLor.Vdat.Base;

using CaldeLor.Lib.Base;
using CaldeLor.Lib.TechMath;
using static CaldeLor.Lib.TechMath.AccuracyValue;

/// <summary>
/// Berechnung von Strecken im Anlage-Endmaßsystem.
/// </summary>
public abstract class BerechnungsAktion(Projekt projekt) : DefaultAktion(projekt) {
	/// <summary>
	/// Verarbeitungsoptionen
	/// </summary>
	public enum Option {
		/// <summary>
		/// Keine
		/// </summary>
		ohne,
		/// <summary>
		/// Ersetzen
		/// </summary>
		neu,
		/// <summary>
		/// Mittelung
		/// </summary>
		mittel
	};

	/// <summary>
	/// Wert aus String (alle Varianten möglich).
	/// </summary>
	/// <param name="sop">"neu", "mittel"</param>
	/// <returns>Option</returns>
	public static Option GetOption(string sop) {
		// Matching is case-sensitive; callers lowercase the text first. Any other text, including
		// a number, yields ohne.
		return sop switch {
			"neu" => Option.neu,
			"mittel" => Option.mittel,
			_ => Option.ohne,
		};
	}

	/// <summary>
	/// Liefert DummyWert.
	/// </summary>
	public static readonly Punkt InitPunkt = new("");
	/// <summary>
	/// Until BerechneAEMass runs, the protocol shows the dummy point with an empty number.
	/// </summary>
	private Punkt PunktA = InitPunkt;
	private Punkt PunktE = InitPunkt;

	/// <summary>
	/// Funktion zum Speichern einen Neupunktes.
	/// </summary>
	/// <param name="newPunkt">Neupunkt</param>
	/// <param name="option">Optionen: ohne, neu oder mittel bei bestehendem Punkt</param>
	/// <returns>Protokollzeile</returns>
	/// <exception cref="MsgException"></exception>
	protected string NeuPunkt(Punkt newPunkt, Option option = Option.ohne) {
		// The old point is removed before the new one is added so the point store does not reject
		// the number as a duplicate.
		string UeberschreibePunkt(Punkt punkt, Punkt oldPunkt) {
			Projekt.Punktverwaltung.RemovePunkt(oldPunkt);
			_ = Projekt.Punktverwaltung.AddPunkt(punkt);
			return $"{punkt}" + $"\n\tüberschreibt {oldPunkt}";
		}

		string MittelPunkt(Punkt punkt, Punkt oldPunkt) {
			Coordinate koorddiff = oldPunkt.Koordinate - punkt.Koordinate;
			// Mean of both coordinates; koorddiff, old minus new, is logged to show how far the
			// two determinations differ.
			Coordinate koordmittel = (oldPunkt.Koordinate + punkt.Koordinate) / new AccuracyValue(2, 0);
			// The averaged point keeps the number but gets no ErstellungsNummer, unlike a freshly
			// added point.
			Punkt mpunkt = new(punkt.Nummer, koordmittel);
			Projekt.Punktverwaltung.RemovePunkt(oldPunkt);
			_ = Projekt.Punktverwaltung.AddPunkt(mpunkt);
			return $"{mpunkt}" + $"\n\tMittel aus   {punkt}, Diff. {koorddiff.ToString(Punkt.Koordinatengenauigkeit, Punkt.BreiteKoordinate)}";
		}

		string protokollzeile;
		// A point with a dummy number is only written to the protocol and never stored.
		if (IsDummyValue(newPunkt.Nummer)) {
			protokollzeile = newPunkt.ToString();
		} else {
			if (Projekt.Punktverwaltung.TryGetValue(newPunkt, out Punkt oldPunkt)) {
				protokollzeile = option switch {
					Option.neu => UeberschreibePunkt(newPunkt, oldPunkt),
					Option.mittel => MittelPunkt(newPunkt, oldPunkt),
					Option.ohne => throw new MsgException("Punkt " + newPunkt.Nummer + " bereits vorhanden, Option fehlt."),
					_ => throw new MsgException("Ungültige Option!"),
				};
			} else {
				newPunkt.ErstellungsNummer = Nummer;
				if (!Projekt.Punktverwaltung.AddPunkt(newPunkt)) {
					throw new MsgException(newPunkt + " konnte nicht gespeichert werden.");
				}
				protokollzeile = newPunkt.ToString();
			}
		}
		return protokollzeile;
	}

	/// <summary>
	/// Liefert FehlerInfo.
	/// </summary>
	/// <param name="fehler">Der Fehler.</param>
	/// <param name="fehlergrenze">Die Fehlergrenze.</param>
	/// <returns>Die FehlerInfo.</returns>
	protected static string FehlerInfo(AccuracyValue fehler, AccuracyValue fehlergrenze) {
		// Only the absolute value is compared, so a negative error beyond the limit is flagged as
		// well.
		return Abs(fehler) > fehlergrenze ? " *** Fehlergrenze überschritten ***" : string.Empty;
	}

	/// <summary>
	/// Protokolliere A-E-Maß.
	/// </summary>
	/// <param name="mitOA">Mit O-A-Angabe</param>
	protected void ProtokolliereAEMass(bool mitOA = false) {
		Rechner rechner = Projekt.Rechner;
		ProtokolliereAEMassIntern(mitOA ? " O " + rechner.O.ToString(rechner.Wirkstellen) + " A " + rechner.A.ToString(rechner.Wirkstellen) : "");
	}

	/// <summary>
	/// Protokolliere A-E-Maß.
	/// </summary>
	/// <param name="sstr"></param>
	/// <param name="zenit"></param>
	protected void ProtokolliereAEMass(AccuracyValue sstr, AccuracyValue zenit) {
		Rechner rechner = Projekt.Rechner;
		ProtokolliereAEMassIntern("S-Str " + sstr.ToString(rechner.Laengengenauigkeit, Spb) + " Zenit " + zenit.ToString(rechner.Winkelgenauigkeit, Spb));
	}

	private void ProtokolliereAEMassIntern(string s) {
		Rechner rechner = Projekt.Rechner;
		AccuracyValue fehler = rechner.Fehler;
		AccuracyValue fehlergrenze = rechner.Fehlergrenze;
		string sInfo = FehlerInfo(fehler, fehlergrenze);
		// Labels are padded to two field widths plus one so the values line up under each other.
		Projekt.Lst($"{"Anlegemaß".PadRight(Spb * 2 + 1)} {rechner.AnlMass.ToString(rechner.Laengengenauigkeit, Spb)} {PunktA}");
		Projekt.Lst($"{"Endmaß (ger)".PadRight(Spb * 2 + 1)} {rechner.EndMassGer.ToString(rechner.Laengengenauigkeit, Spb)} {PunktE}");
		Projekt.Lst($"{"Endmaß (gem)".PadRight(Spb * 2 + 1)} {rechner.EndMassGem.ToString(rechner.Laengengenauigkeit, Spb)} F {fehler.ToString(rechner.Laengengenauigkeit, Spb)} " + $"D {fehlergrenze.ToString(rechner.Laengengenauigkeit, Spb)} M {rechner.Massstab.ToString(rechner.Wirkstellen)}"
			+ (!string.IsNullOrEmpty(s) ? " " + s : ""));
		if (!string.IsNullOrEmpty(sInfo)) {
			Projekt.Lst(sInfo);
		}
	}

	/// <summary>
	/// Berechne die Strecke in der Ebene.
	/// </summary>
	/// <param name="punktA">Punkt A</param>
	/// <param name="punktE">Punkt E</param>
	/// <param name="anlMass">Anlegemaß oder gleich Null</param>
	/// <returns>EndmaßGer bei anlMass</returns>
	public AccuracyValue BerechneAEMass(Punkt punktA, Punkt punktE, AccuracyValue? anlMass = null) {
		var rechner = Projekt.Rechner;
		PunktA = punktA;
		PunktE = punktE;
		rechner.SetAE(punktA.Koordinate, punktE.Koordinate);
		// Without an Anlegemaß the start measure is zero.
		rechner.AnlMass = anlMass != null ? anlMass.Value : Null;
		// Depends on SetAE and AnlMass being set first.
		return rechner.EndMassGer;
	}
}
