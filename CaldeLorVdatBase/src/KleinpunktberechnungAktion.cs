/*
 * Computes small points from orthogonal measurements along a line from point A to point E and
 * stores them in the project's point register. Execute walks the content lines as a small state
 * machine: one A line, one E line, then any number of new-point lines. After the E line the
 * Rechner gets the A-E line and the optional measured end length. Each new point's coordinate is
 * then derived from its Hoch and Rechts values and saved through NeuPunkt with its option.
 */
namespace CaldeLor.Vdat.Base;

using CaldeLor.Lib.Base;
using CaldeLor.Lib.TechMath;
using static CaldeLor.Lib.TechMath.AccuracyValue;

/// <summary>
/// Kleinpunktberechnung
/// </summary>
public class KleinpunktberechnungAktion(Projekt projekt) : BerechnungsAktion(projekt) {
	/// <summary>
	/// Set by BerechneParameter so that SaveNeuPunkt writes the Ordinate/Abszisse header once,
	/// before the first point measured on that line.
	/// </summary>
	private bool Ueberschrift;

	/// <summary>
	/// Berechnungselement hinzufügen
	/// </summary>
	/// <param name="pnr">Neupunkt</param>
	/// <param name="hochMass">Orthogonal Hoch in A-E-Strecke</param>
	/// <param name="rechts">Orthonogal Rechts in A-E-Strecke</param>
	/// <param name="option">Wie mit diesem Punkt umgehen</param>
	public void AddInhalt(string pnr, string? hochMass = null, string? rechts = null, Option option = Option.ohne) {
		string s = pnr.PadLeft(Punkt.BreitePunktnummer);
		if (!string.IsNullOrEmpty(hochMass)) {
			s += " " + hochMass.PadLeft(Spb);
		}
		if (!string.IsNullOrEmpty(rechts)) {
			s += " " + rechts.PadLeft(Spb);
		}
		if (option != Option.ohne) {
			s += $" {option}";
		}
		Inhalt.AddLast(s);
	}

	/// <summary>
	/// Berechne Parameter und protokolliere A-E-Maß.
	/// </summary>
	/// <param name="endMassGem">Gemessenes Endmaß</param>
	public void BerechneParameter(AccuracyValue? endMassGem) {
		Ueberschrift = true;
		Rechner rechner = Projekt.Rechner;
		// A missing measured end length falls back to the computed one; KBBerechneParameter must
		// run after this and after BerechneAEMass.
		rechner.EndMassGem = endMassGem ?? rechner.EndMassGer;
		rechner.KBBerechneParameter();
		ProtokolliereAEMass(mitOA: true);
	}

	/// <summary>
	/// Berechnung der Neupunktkoordinate.
	/// </summary>
	/// <param name="rechts">Rechtsmaß</param>
	/// <param name="hoch">Hochmaß</param>
	/// <returns>Neupunkt</returns>
	public Coordinate BerechneNeuPunktKoordinate(AccuracyValue rechts, AccuracyValue hoch) {
		return Projekt.Rechner.KBNeupunkt(rechts, hoch);
	}

	/// <summary>
	/// Speichert Punkt und protokolliert
	/// </summary>
	/// <param name="punktN">Neupunkt</param>
	/// <param name="option">Umgang mit Punkt</param>
	/// <exception cref="MsgException"></exception>
	public void SaveNeuPunkt(Punkt punktN, Option option) {
		Rechner rechner = Projekt.Rechner;
		if (Ueberschrift) {
			Ueberschrift = false;
			Projekt.Lst("Ordinate".PadLeft(Spb) + " " + "Abszisse".PadLeft(Spb));
		}
		Projekt.Lst($"{rechner.KBRechts.ToString(rechner.Laengengenauigkeit, Spb)} {rechner.KBHoch.ToString(rechner.Laengengenauigkeit, Spb)} {"".PadLeft(Spb)} {NeuPunkt(punktN, option)}");
	}

	/// <summary>
	/// The kind of content line Execute expects next; Execute advances with lineart++, so the
	/// declared order A, E, N is the reading order.
	/// </summary>
	private enum LineArt {
		A,
		E,
		N
	};

	/// <summary>
	/// Führe die Aktionen aus
	/// </summary>
	public override void Execute() {
		int zeile = 0;
		LineArt lineart = LineArt.A;
		Punkt punktA = InitPunkt;
		AccuracyValue anlMass = Null;
		try {
			Init();
			foreach (string l in Inhalt) {
				zeile++;
				if (l.StartsWith('#')) {
					Projekt.Lst(l.TrimStart('#').Trim());
				} else {
					switch (lineart) {
						case LineArt.A:
							string[] af = l.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
							if (af.Length > 0) {
								if (!Projekt.Punktverwaltung.TryGetValue(af[0], out punktA)) {
									throw new MsgException("Punkt " + af[0] + " ist nicht vorhanden.");
								}
								// The Anlegemaß stays Null when it is missing or given as the
								// dummy value.
								if (af.Length > 1 && !IsDummyValue(af[1])) {
									anlMass = new AccuracyValue(af[1]);
								}
								lineart++;
							} else {
								throw new MsgException("Erwarte A-Pkt [Anlegemaß].");
							}
							break;
						case LineArt.E:
							string[] ef = l.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
							AccuracyValue? endmassgem;
							if (ef.Length > 0) {
								if (!Projekt.Punktverwaltung.TryGetValue(ef[0], out Punkt punktE)) {
									throw new MsgException("Punkt " + ef[0] + " ist nicht vorhanden.");
								}
								_ = BerechneAEMass(punktA, punktE, anlMass);
								// A null endmassgem makes BerechneParameter use the computed end
								// length.
								endmassgem = ef.Length > 1 && !IsDummyValue(ef[1]) ? new AccuracyValue(ef[1]) : null;
								lineart++;
							} else {
								throw new MsgException("Erwarte E-Pkt [Endmaß].");
							}
							BerechneParameter(endmassgem);
							break;
						case LineArt.N:
							string[] nf = l.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
							if (nf.Length > 1) {
								string pnr = nf[0];
								AccuracyValue hoch = new(nf[1]);
								AccuracyValue rechts = Null;
								Option option = Option.ohne;
								if (nf.Length > 2) {
									// The third field is either an option or the Rechts value:
									// "101 12.34 mittel" gives Hoch 12.34, Rechts Null and option
									// mittel, while "101 12.34 -3.10 neu" gives Rechts -3.10 and
									// option neu.
									option = GetOption(nf[2].ToLower());
									if (option == Option.ohne) {
										if (!IsDummyValue(nf[2])) {
											rechts = new AccuracyValue(nf[2]);
										}
										if (nf.Length > 3) {
											option = GetOption(nf[3].ToLower());
										}
									}
								}
								// BerechneNeuPunktKoordinate takes Rechts before Hoch, the reverse
								// of the field order in the line.
								Punkt neu = new(pnr, BerechneNeuPunktKoordinate(rechts, hoch));
								SaveNeuPunkt(neu, option);
							} else {
								throw new MsgException("Erwarte N-Pkt Hoch [Rechts] [mittel/neu].");
							}
							break;
					}
				}
			}
		} catch (Exception ex) {
			Projekt.Lst(ex.Message);
			// The counter within Inhalt is added to the action's own line Zeile to point at the
			// failing line, and Done still runs in finally.
			throw new MsgException("Zeile " + (Zeile + zeile) + ": " + ex.Message);
		} finally {
			Done();
		}
	}
}
