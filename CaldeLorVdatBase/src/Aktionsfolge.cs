namespace CaldeLor.Vdat.Base;

using System.Text;
using CaldeLor.Lib.Base;

/// <summary>
/// Menge/Folge von Aktionen
/// </summary>
internal class Aktionsfolge(Projekt projekt, string aktionsdateiname) {
	private readonly Projekt Projekt = projekt;

	/// <summary>
	/// Liste der Aktionen
	/// </summary>
	public LinkedList<DefaultAktion> Aktionen { get; private set; } = [];
	/// <summary>
	/// Zu einem Objekt serialisierte Aktionen sind veraltet.
	/// </summary>
	public bool HasChanged { get; private set; }

	/// <summary>
	/// Aktionsdatei
	/// </summary>
	public string Aktionsdateiname { get; private set; } = aktionsdateiname;
	/// <summary>
	/// Letzte Änderungszeit
	/// </summary>
	public DateTime AktionsdateiDateTime { get; private set; }

	/// <summary>
	/// Lade die Aktionsdatei
	/// </summary>
	public void Load() {
		// Without the file nothing is loaded, the list stays as it was and HasChanged is left
		// untouched; only a message is shown.
		if (File.Exists(Aktionsdateiname)) {
			string beschreibung = string.Empty;
			char[] zeichenNichtUebrig = [' ', '\t'];
			int nr = 0;
			DefaultAktion? aktuelleAktion = null;
			// The write time is kept so that IsExternChanged can later detect a newer version
			// written by someone else.
			AktionsdateiDateTime = Directory.GetLastWriteTime(Aktionsdateiname);
			foreach (string zeile in File.ReadLines(Aktionsdateiname, Encoding.UTF8)) {
				nr++;
				string einlesezeile = zeile.TrimStart(zeichenNichtUebrig);
				if (einlesezeile.StartsWith('#')) {
					// Strips the '#' plus one following space or tab, so "# Text" and "#Text" both
					// yield "Text"; a lone "#" yields an empty line.
					int anfangszeichenZuEntfernen = einlesezeile.Length >= 2 && (einlesezeile[1] == ' ' || einlesezeile[1] == '\t') ? 2 : 1;
					einlesezeile = einlesezeile[anfangszeichenZuEntfernen..].TrimEnd(zeichenNichtUebrig);
					if (string.IsNullOrEmpty(beschreibung)) {
						beschreibung = einlesezeile;
					} else {
						// Consecutive comment lines gather into one multi-line description until
						// the next '@' line claims it.
						beschreibung += "\n" + einlesezeile;
					}
				} else {
					int iat = einlesezeile.IndexOf('@');
					if (iat >= 0) {
						// Everything after the first '@' is the action name; any text before the
						// '@' is ignored.
						aktuelleAktion = DefaultAktion.GetAktion(einlesezeile[(iat + 1)..].Trim(zeichenNichtUebrig), Projekt);
						aktuelleAktion.Beschreibung = beschreibung;
						aktuelleAktion.Zeile = nr;
						// Nummer is 1-based and follows file order, so the first action gets 1.
						aktuelleAktion.Nummer = Aktionen.Count + 1;
						Aktionen.AddLast(aktuelleAktion);
						beschreibung = string.Empty;
					} else {
						if (!string.IsNullOrEmpty(beschreibung)) {
							// Comments between content lines stay in the action's content; empty
							// comment lines are dropped here by RemoveEmptyEntries.
							foreach (string line in beschreibung.Split('\n', StringSplitOptions.RemoveEmptyEntries)) {
								// Comment or content lines before the first '@' have no action yet
								// and are silently lost.
								aktuelleAktion?.Inhalt.AddLast("#" + line);
							}
							beschreibung = string.Empty;
						}
						// The untrimmed line is stored so indentation survives a save; only fully
						// empty lines are skipped.
						if (!string.IsNullOrEmpty(zeile)) {
							aktuelleAktion?.Inhalt.AddLast(zeile);
						}
					}
				}
			}
			HasChanged = false;
		} else {
			Projekt.LibIO.ShowMessage(Aktionsdateiname + " ist nicht vorhanden.");
		}
	}

	/// <summary>
	/// Sichere die Aktionsdatei
	/// </summary>
	public void Save() {
		try {
			StringBuilder saveComments = new();
			if (File.Exists(Aktionsdateiname)) {
				// Only shows the message when the file is newer than the last load or save; saving
				// still goes ahead and overwrites it.
				_ = IsExternChanged();
				// Collects the leading '#' block of the old file so the header comments survive;
				// it stops at the first empty line.
				foreach (string zeile in File.ReadLines(Aktionsdateiname, Encoding.UTF8)) {
					if (string.IsNullOrEmpty(zeile)) {
						break;
					} else if (zeile.StartsWith("# Gespeichert am ")) {
						// The old timestamp is left out, as a fresh one is written below.
						continue;
					} else if (zeile.StartsWith('#')) {
						_ = saveComments.AppendLine(zeile);
					} else {
						// If an action line follows the comments directly, they belong to that
						// action and are not kept as a header.
						_ = saveComments.Clear();
						break;
					}
				}
				// Moving the old file to .bak must happen after reading its header, because the
				// file is gone afterwards.
				_ = CreateBackup();
			}
			using (StreamWriter sw = File.CreateText(Aktionsdateiname)) {
				sw.WriteLine($"# Gespeichert am {DateTime.Now}");
				if (saveComments.Length > 0) {
					sw.Write(saveComments.ToString());
				}
				foreach (DefaultAktion aktion in Aktionen) {
					// Every action starts with an empty line, which also ends the header block for
					// the next Save.
					sw.WriteLine();
					foreach (string line in aktion.Beschreibung.Split('\n', StringSplitOptions.RemoveEmptyEntries)) {
						sw.WriteLine("# " + line);
					}
					sw.WriteLine("@" + aktion.Name);
					foreach (string inhalt in aktion.Inhalt) {
						sw.WriteLine(inhalt);
					}
				}
				sw.Close();
				HasChanged = false;
			}
			// Taken after the writer is closed, so the own write is not later reported as an
			// external change.
			AktionsdateiDateTime = Directory.GetLastWriteTime(Aktionsdateiname);
		} catch (Exception ex) {
			Projekt.LibIO.ShowMessage("Fehler beim Speichern der Datei " + Aktionsdateiname, ex);
		}
	}

	/// <summary>
	/// Erzeuge ein Backup von Aktionsdateinamen
	/// </summary>
	/// <returns>Datei Aktionsdateiname existiert noch</returns>
	public bool CreateBackup() {
		if (File.Exists(Aktionsdateiname)) {
			// Example: "dir/plan.txt" becomes "dir/plan.txt.bak"; an older backup is deleted first
			// because File.Move does not overwrite.
			string bakFile = Path.Combine(Path.GetDirectoryName(Aktionsdateiname) ?? string.Empty, Path.GetFileName(Aktionsdateiname) + ".bak");
			if (File.Exists(bakFile)) { File.Delete(bakFile); }
			File.Move(Aktionsdateiname, bakFile);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Ist die Aktionsdatei extern geändert worden. Ein Speichernden Aktionen hat dann nicht stattgefunden.
	/// </summary>
	/// <param name="msg">Anzeige einer InfoMessage</param>
	/// <returns>ja/nein</returns>
	public bool IsExternChanged(bool msg = true) {
		if (File.Exists(Aktionsdateiname)) {
			DateTime sactual = Directory.GetLastWriteTime(Aktionsdateiname);
			// Only a strictly newer write time counts; an equal time is treated as unchanged.
			if (AktionsdateiDateTime.CompareTo(sactual) < 0) {
				if (msg) {
					Projekt.LibIO.ShowMessage(Aktionsdateiname + " wurde extern geändert.");
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Erzuege einen Aufzählung der Aktionen.
	/// </summary>
	/// <returns>Aufzählung</returns>
	public IEnumerable<DefaultAktion> EnumAktionen() {
		foreach (DefaultAktion aktion in Aktionen) {
			yield return aktion;
		}
	}

	/// <summary>
	/// Hänge Aktion an die bestehende Liste an.
	/// </summary>
	/// <param name="aktion"></param>
	/// <returns>LinkedListNode</returns>
	public LinkedListNode<DefaultAktion> AddLastAktionen(DefaultAktion aktion) {
		// Any append marks the list as differing from the file.
		HasChanged = true;
		return Aktionen.AddLast(aktion);
	}

	/// <summary>
	/// Lösche die Liste der Aktionen
	/// </summary>
	public void ClearAktionen() {
		// Clearing an empty list does not mark it as changed.
		if (Aktionen.Count > 0) {
			HasChanged = true;
		}
		Aktionen.Clear();
	}
}
