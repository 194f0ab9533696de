/*
 * Computes areas from closed rings of existing points given as action content lines, and logs each
 * follow point and each partial area. Execute reads the lines in two modes: a start line names one
 * point, and each later line names a point with an optional measured span and radius. Coming back
 * to the start point closes a partial area and switches back to start mode. The geometry is done
 * by the project's Rechner, whose FB properties are set step by step, so AddStartpunkt,
 * AddFolgepunkt and BerechneParameter must run in that order. Partial areas are summed in fields
 * that Init resets.
 */
namespace CaldeLor.Vdat.Base;

using CaldeLor.Lib.Base;
using CaldeLor.Lib.TechMath;
using static CaldeLor.Lib.TechMath.AccuracyValue;

/// <summary>
/// Flächenberechnung
/// </summary>
public class FlaechenberechnungAktion(Projekt projekt) : BerechnungsAktion(projekt) {
	/// <summary>
	/// Aktionsausgangspunkt
	/// </summary>
	public Punkt Startpunkt { get; private set; } = InitPunkt;
	/// <summary>
	/// Running sums over all rings closed in one Execute; the Natur sum only grows while the
	/// Rechner reports FBZuReduzieren.
	/// </summary>
	private AccuracyValue Gesamtflaeche;
	private AccuracyValue GesamtflaecheNatur;
	/// <summary>
	/// Counts closed rings; ProtokolliereFlaechensumme writes a total only once this reaches two.
	/// </summary>
	private int AnzahlTeilflaechen;

	/// <summary>
	/// Initialisierung bei Beginn.
	/// </summary>
	public override void Init() {
		base.Init();
		AnzahlTeilflaechen = 0;
		// Reset here so that a repeated Execute does not add to the totals of an earlier run.
		Gesamtflaeche = GesamtflaecheNatur = Null;
	}

	/// <summary>
	/// Berechnungselement hinzufügen
	/// </summary>
	/// <param name="nummer">Neupunkt</param>
	/// <param name="spanne">Anschlussgröße an Streckenende</param>
	/// <param name="radius">Kreisbogenzugehörigkeit</param>
	public void AddInhalt(string nummer, string? spanne = null, string? radius = null) {
		string s = nummer.PadLeft(Punkt.BreitePunktnummer);
		// A radius without a span gets the dummy value as its span, because Execute reads the
		// radius only from the third field; without this, a line with number and radius would have
		// its radius read as a span.
		if (string.IsNullOrEmpty(spanne) && !string.IsNullOrEmpty(radius)) {
			spanne = DummyValue;
		}
		if (!string.IsNullOrEmpty(spanne)) {
			s += " " + spanne.PadLeft(Spb);
		}
		if (!string.IsNullOrEmpty(radius)) {
			s += " " + radius.PadLeft(Spb);
		}
		Inhalt.AddLast(s);
	}

	/// <summary>
	/// Wird ein Startpunkt angegeben, wird dieser hier erstmalig verarbeitet.
	/// </summary>
	/// <param name="punkt">Startpunkt</param>
	public void AddStartpunkt(Punkt punkt) {
		// The start coordinate must reach the Rechner before any follow point; the header row
		// written here ends with the start point's coordinate.
		Projekt.Rechner.FBStartKoord = punkt.Koordinate;
		Startpunkt = punkt;
		Projekt.Lst($"{punkt.Nummer.PadLeft(Punkt.BreitePunktnummer)} {"Spanne".PadLeft(Spb)} {"F".PadLeft(Spb)} {"D".PadLeft(Spb)} " + $"{"Radius".PadLeft(Spb)} {"F-Seg".PadLeft(Spb)} {punkt.Koordinate.ToString(Punkt.Koordinatengenauigkeit, Punkt.BreiteKoordinate)}");
	}

	/// <summary>
	/// Berechnet die Anschlussgröße an den neuen Punkt.
	/// </summary>
	/// <param name="punkt">Neupunkt</param>
	/// <returns>Anschlussgröße</returns>
	public AccuracyValue AddFolgepunkt(Punkt punkt) {
		Rechner rechner = Projekt.Rechner;
		// Must come before BerechneParameter for the same point, because BerechneParameter falls
		// back to FBSpanneGer when no span was measured.
		rechner.FBFolgeKoord = punkt.Koordinate;
		return rechner.FBSpanneGer;
	}

	/// <summary>
	/// Berechne Parameter und protokolliere den Folgepunkt.
	/// </summary>
	/// <param name="punkt">Neupunkt</param>
	/// <param name="spanneGem">Gemessene Anschlussgröße, oder null.</param>
	/// <param name="radiusGem">Gemessener Radius, oder null.</param>
	public void BerechneParameter(Punkt punkt, AccuracyValue? spanneGem = null, AccuracyValue? radiusGem = null) {
		Rechner rechner = Projekt.Rechner;
		// Without a measured span the computed one is used, so its error is zero-based on itself;
		// without a radius Null is passed.
		rechner.FBSpanneGem = spanneGem ?? rechner.FBSpanneGer;
		rechner.FBRadius = radiusGem ?? Null;
		rechner.FBBerechneFolgepunkt();
		ProtokolliereFolgepunkt(punkt);
	}

	private void ProtokolliereFolgepunkt(Punkt punkt) {
		Rechner rechner = Projekt.Rechner;
		string segmentlaenge;
		string segmentanteil;
		// Radius and segment columns are filled only for an arc with a nonzero radius; otherwise
		// padding of width Spb keeps the coordinate column aligned.
		if (rechner.FBRadius != 0) {
			segmentlaenge = rechner.FBRadius.ToString(rechner.Laengengenauigkeit, Spb);
			segmentanteil = rechner.FBSeg.ToString(rechner.Laengengenauigkeit, Spb);
		} else {
			segmentlaenge = segmentanteil = "".PadLeft(Spb);
		}
		AccuracyValue fehler = rechner.Fehler;
		AccuracyValue fehlergrenze = rechner.Fehlergrenze;
		string sInfo = FehlerInfo(fehler, fehlergrenze);
		Projekt.Lst($"{punkt.Nummer.PadLeft(Punkt.BreitePunktnummer)} " +
			$"{rechner.FBSpanneGem.ToString(rechner.Laengengenauigkeit, Spb)} " +
			$"{fehler.ToString(rechner.Laengengenauigkeit, Spb)} " +
			$"{fehlergrenze.ToString(rechner.Laengengenauigkeit, Spb)} " +
			segmentlaenge + " " + segmentanteil + " " +
			punkt.Koordinate.ToString(Punkt.Koordinatengenauigkeit, Punkt.BreiteKoordinate));
		if (!string.IsNullOrEmpty(sInfo)) {
			Projekt.Lst(sInfo);
		}
	}

	/// <summary>
	/// Protokolliere die Flächen der Teilflächen und addiere sie.
	/// </summary>
	public void ProtokolliereTeilflaeche() {
		AnzahlTeilflaechen++;
		Rechner rechner = Projekt.Rechner;
		AccuracyValue flaeche = rechner.FBFlaeche;
		// Adds this ring's area to the run total; for example, rings of 120.50 and 80.00 later
		// give a Gesamtfläche of 200.50.
		Gesamtflaeche += flaeche;
		string s = "Fläche: " + flaeche.ToString(rechner.Laengengenauigkeit, Spb);
		if (rechner.FBZuReduzieren) {
			AccuracyValue flaecher = rechner.FBFlaecheReduziert;
			GesamtflaecheNatur += flaecher;
			s += ", Natur: " + flaecher.ToString(rechner.Laengengenauigkeit, Spb);
		}
		Projekt.Lst(s + " DF " + rechner.FBFehlergrenze.ToString(rechner.Laengengenauigkeit, Spb));
	}

	/// <summary>
	/// Protokolliere die Flächensumme, falls Teilflächenzahl größer als eins.
	/// </summary>
	public void ProtokolliereFlaechensumme() {
		if (AnzahlTeilflaechen >= 2) {
			Rechner rechner = Projekt.Rechner;
			string s = "Gesamtfläche: " + Gesamtflaeche.ToString(rechner.Laengengenauigkeit, Spb);
			if (rechner.FBZuReduzieren) {
				s += ", Natur: " + GesamtflaecheNatur.ToString(rechner.Laengengenauigkeit, Spb);
			}
			Projekt.Lst(s);
		}
	}

	/// <summary>
	/// Führe die Aktionen aus
	/// </summary>
	public override void Execute() {
		int zeile = 0;
		bool startpunktsuche = true;
		try {
			Init();
			foreach (string l in Inhalt) {
				zeile++;
				if (l.StartsWith('#')) {
					Projekt.Lst(l.TrimStart('#').Trim());
				} else if (startpunktsuche) {
					string[] f = l.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
					if (f.Length > 0) {
						if (!Projekt.Punktverwaltung.TryGetValue(f[0], out Punkt punkt)) {
							throw new MsgException("Punkt " + f[0] + " ist nicht vorhanden.");
						}
						startpunktsuche = false;
						AddStartpunkt(punkt);
					} else {
						throw new MsgException("Erwarte Startpunkt.");
					}
				} else {
					string[] f = l.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
					if (f.Length > 0) {
						if (!Projekt.Punktverwaltung.TryGetValue(f[0], out Punkt punkt)) {
							throw new MsgException("Punkt " + f[0] + " ist nicht vorhanden.");
						}
						_ = AddFolgepunkt(punkt);
						AccuracyValue? spanne = null;
						AccuracyValue? radius = null;
						if (f.Length > 1) {
							// A dummy field leaves the span null, so the computed span is used;
							// the radius is read only when a third field exists.
							if (!IsDummyValue(f[1])) {
								spanne = new AccuracyValue(f[1]);
							}
							if (f.Length > 2 && !IsDummyValue(f[2])) {
								radius = new AccuracyValue(f[2]);
							}
						}
						BerechneParameter(punkt, spanne, radius);
						// Returning to the start point closes the ring: its area is logged and the
						// next line is read as a new start point.
						if (Startpunkt.Equals(punkt)) {
							ProtokolliereTeilflaeche();
							startpunktsuche = true;
						}
					} else {
						throw new MsgException("Erwarte Folgepunkt.");
					}
				}
			}
			// Ending while a ring is still open is an error, so an unclosed ring never reaches the
			// sum.
			if (!startpunktsuche) {
				throw new MsgException("Vorzeitiges Ende ohne Flächenschluss.");
			}
			ProtokolliereFlaechensumme();
		} catch (Exception ex) {
			Projekt.Lst(ex.Message);
			// zeile counts the entries of Inhalt, comment lines included, and is added to Zeile,
			// the action's line in the action file, to name the failing line; Done still runs in
			// finally.
			throw new MsgException("Zeile " + (Zeile + zeile) + ": " + ex.Message);
		} finally {
			Done();
		}
	}
}
