/*
 * Reads program name, version and window title from the executing assembly's file version info on
 * Windows, and uses built-in defaults elsewhere or when reading fails. ReadLic loads a "lic"
 * preference file, takes the licensee, point limit, licensed version and expiry date from keys A
 * to D, and sets the static HatLizenz flag. Until that flag is true, LizensiertFuer and
 * MaxPunktanzahl return trial values. Because HatLizenz is static, every instance shares one
 * license state.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CaldeLor.Vdat.Base
{
	using CaldeLor.Lib.Interfaces;
	using CaldeLor.Lib.Base;

	/// <summary>
	/// Programmmeta.
	/// </summary>
	public class VdatProgInfos
	{
		#region Felder und Membervariablen
		private int _LizensierteMaxPunktanzahl;
		private string _LizensiertFuer = string.Empty;
		#endregion

		#region Konstruktor
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="libIO"><c>App</c>-Methode <see cref="ILibIO"/>-Interface.</param>
		public VdatProgInfos(
			ILibIO libIO)
		{
			ILibIO = libIO;
			FileVersionInfo? fileVersionInfo = null;
			try
			{
				// Version info is read only on Windows; on other platforms fileVersionInfo stays
				// null, so each ?? fallback below applies.
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
					fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			}
			catch (Exception ex)
			{
				libIO.ShowMessage("Fehler beim Lesen der Versionsinformationen", ex);
			}
			var autor = fileVersionInfo?.CompanyName ?? "Beispielfirma";
			this.ProgramName = fileVersionInfo?.ProductName ?? "VDAT";
			this.Version = fileVersionInfo?.ProductVersion ?? "8.1.0";
			this.Titel = $"{this.ProgramName} {this.Version} (c) {DateTime.Now.Year} {autor} (beispielfirma.example)";
		}

		private ILibIO ILibIO { get; init; }
		#endregion

		#region Eigenschaften
		/// <summary>
		/// Programmname.
		/// </summary>
		public string ProgramName { get; }

		/// <summary>
		/// <c>Form.Text</c> vom Hauptfenster.
		/// </summary>
		public string Titel { get; }

		/// <summary>
		/// Programmversion.
		/// </summary>
		public string Version { get; }

		/// <summary>
		/// Lizensiert inhaber.
		/// </summary>
		public string LizensiertFuer => !HatLizenz ? "Probierversion" : _LizensiertFuer;

		/// <summary>
		/// Lizensierte Version.
		/// </summary>
		public string LizensierteVersion { get; private set; } = string.Empty;

		/// <summary>
		/// Lizensierte max. Punktanzahl.
		/// </summary>
		public int MaxPunktanzahl => !HatLizenz ? 3 : _LizensierteMaxPunktanzahl;

		/// <summary>
		/// Lizensiertes max. Datum.
		/// </summary>
		public string LizensiertesDatum { get; private set; } = string.Empty;

		/// <summary>
		/// Lizenz lesen.
		/// </summary>
		public static bool HatLizenz { get; private set; }

		#endregion

		#region Methoden

		/// <summary>
		/// Daten der Lizenztei lesen.
		/// </summary>
		public void ReadLic(string? defaultDir = null)
		{
			try
			{
				var pm = new PreferenceManager(ILibIO, ProgramName, "lic", defaultDir);
				if (pm.Load(true))
				{
					if (pm.TryGetPreference("A", out var p))
					{
						_LizensiertFuer = p.ValueToString;
					}

					if (pm.TryGetPreference("B", out p))
					{
						var i = 0;
						// The point limit is overwritten only when GetAsInt returns true;
						// otherwise it keeps its previous value.
						if (p.GetAsInt(ref i))
							_LizensierteMaxPunktanzahl = i;
					}

					if (pm.TryGetPreference("C", out p))
					{
						LizensierteVersion = p.ValueToString;
					}
					else
						LizensierteVersion = "8.0.0";

					if (pm.TryGetPreference("D", out p))
					{
						LizensiertesDatum = p.ValueToString;
					}

					CultureInfo culture = new("de-DE");
					var vdat = Version.Split('.');
					var vlic = LizensierteVersion.Split('.');
					// Only major and minor are compared, joined with a comma and parsed as de-DE
					// decimals. For example, program "8.1.0" gives 8,1 and license "8.2" gives
					// 8,2; since 8.1 <= 8.2, the license is accepted. A license version starting
					// "*.*" accepts any program version.
					if (vdat.Length >= 2 && vlic.Length >= 2)
					{
						// Version ok?
						if ((vlic[0] == "*" && vlic[0] == vlic[1]) ||
							(double.TryParse(vdat[0] + "," + vdat[1], culture, out var vdatMajorMinor) &&
							double.TryParse(vlic[0] + "," + vlic[1], culture, out var vlicMajorMinor) &&
							vdatMajorMinor <= vlicMajorMinor))
						{
							HatLizenz = true;
						}
					}
					// The date is also parsed as de-DE. If the date has already passed, the
					// license is withdrawn. If the date is empty or cannot be parsed, the result
					// of the version check stands.
					if (HatLizenz && DateTime.TryParse(LizensiertesDatum, culture, out DateTime lpDate))
					{
						// Lizenzdatum gültig?
						if (lpDate < DateTime.Now)
						{
							HatLizenz = false;
						}
					}
				}
			}
			catch { }
		}
		#endregion
	}
}
