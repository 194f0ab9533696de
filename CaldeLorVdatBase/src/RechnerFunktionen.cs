using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using static System.Math;

namespace CaldeLor.Vdat.Base
{
	using CaldeLor.Lib.Interfaces;
	using CaldeLor.Lib.Base;

	/// <summary>
	/// RechnerFunktionen bietet die Funktionen für VDAT aus den Preferences an.
	/// Vorgaben sind die Funktionen mit Preference.Default-Wert verfügbar.
	/// Die Funktionen können mit Sprachunterstützung aus dem C# RoslynCompiler Source interpretiert werden.
	/// Am Ende der von CaldeLor.Vdat.Default.dat eingelesenen Datei erzeugt mit Z.Vdat > SPEZIAL > Preferences abspeichern der der Preferences wird mit RoslynCompiler
	/// der Sourcecode mit Unterstützung der Typen System.Math und System.Environment erzeugt.
	/// </summary>
	public static class RechnerFunktionen
	{
		#region private Felder

		private static ILibIO? _ILibIO = null;
		private static readonly Dictionary<string, FunctionInterpreter> _FunctionInterpreters = [];
		private static readonly RoslynCompile _RoslynCompile = new();
		private static volatile CompileStatus _CompileStatus;
		#endregion

		#region Delegates & Properties
		public delegate double RFTyp(double F, double y);
		public delegate double DTyp(double s);
		public delegate double DFTyp(double F);
		public delegate double FWTyp(double s, int n);
		public delegate double FLTyp(double S);
		public delegate double FQTyp(double S, int n);
		public delegate double M0Typ(double y);

		public enum Koordinatensystem { Unbekannt, GK, UTM }

		/// <summary>
		/// Aktuelles Koordinatensystem falls im Messdokument markiert
		/// </summary>
		public static Koordinatensystem KoordinatensystemAktuell { get; private set; } = Koordinatensystem.Unbekannt;

		/// <summary>
		/// M0 Interpreter vorhanden.
		/// </summary>
		public static bool M0Konfiguriert
		{
			get { return _FunctionInterpreters.ContainsKey("M0"); }
		}
		#endregion

		#region public Helper

		public static void Init(ILibIO? libIO)
		{
			_ILibIO = libIO;
		}

		/// <summary>
		/// Bestimmt die Beschreibung der Funktionen M0 und RF der aktuellen Beschreibungsdatei für die angebene Rechtswert-Koordinate anhand des Rechtswerts und mit Berücksichtigung der Interpreter-Funktionen aus den Einstellungen.
		/// </summary>
		/// <param name="rw">Rechtswert P[0]</param>
		/// <returns>Beschreibung M0 und RF aktuellen Beschreibungsdatei</returns>
		public static string KonfiguriereKoordinatensystem(double rw)
		{
			string fM0 = string.Empty, fRF = string.Empty;
			/// Anhand der Anzahl der Ziffern vor dem Nachkommatrennzeichen wird UTM (8 Ziffern) / GK (7 Ziffern) bestimmt.
			var stellenVorDemPunkt = rw.ToString().Split(',', '.')[0].Length;
			if (stellenVorDemPunkt == 8)
			{
				KoordinatensystemAktuell = Koordinatensystem.UTM;
				if (!_FunctionInterpreters.ContainsKey("M0"))
				{
					M0Delegate = M0_UTMDelegate;
					M0Func = "M0_UTM";
					fM0 = M0Func + "=" + (_FunctionInterpreters.TryGetValue(M0Func, out var fm0) ? $"{fm0}" : "0.9996 * (1 + y * y / 81485378000000.0)");
				}
				if (!_FunctionInterpreters.ContainsKey("RF"))
				{
					RFDelegate = RF_UTMDelegate;
					RFFunc = "RF_UTM";
					fRF = RFFunc + "=" + (_FunctionInterpreters.TryGetValue(RFFunc, out var frf) ? $"{frf}" : "F / 0.99920016 * (1 - y * y / 40742689000000.0)");
				}
			}
			else if (stellenVorDemPunkt == 7)
			{
				KoordinatensystemAktuell = Koordinatensystem.GK;
				if (!_FunctionInterpreters.ContainsKey("M0"))
				{
					M0Delegate = M0_GKDelegate;
					M0Func = "M0_GK";
					fM0 = M0Func + "=" + (_FunctionInterpreters.TryGetValue(M0Func, out var fm0) ? $"{fm0}" : "1.0");
				}
				if (!_FunctionInterpreters.ContainsKey("RF"))
				{
					RFDelegate = RF_GKDelegate;
					RFFunc = "RF_GK";
					fRF = RFFunc + "=" + (_FunctionInterpreters.TryGetValue(RFFunc, out var frf) ? $"{frf}" : "F - F * y * y / 40717161000000");
				}
			}
			else
			{
				KoordinatensystemAktuell = Koordinatensystem.Unbekannt;
				if (!_FunctionInterpreters.ContainsKey("M0"))
				{
					M0Delegate = M0Default;
					M0Func = "M0";
				}
				if (!_FunctionInterpreters.ContainsKey("RF"))
				{
					RFDelegate = RFDefault;
					RFFunc = "RF";
				}
			}

			if (_FunctionInterpreters.ContainsKey("M0"))
			{
				M0Func = "M0";
				fM0 = $"{M0Func}={_FunctionInterpreters[M0Func]}";
			}
			if (_FunctionInterpreters.ContainsKey("RF"))
			{
				RFFunc = "RF";
				fRF = $"{RFFunc}={_FunctionInterpreters[RFFunc]}";
			}

			return (!string.IsNullOrEmpty(fM0) ? $"Abbildungsmaßstab {fM0}" : "") +
					(!string.IsNullOrEmpty(fRF) ? $"\nFlächenreduktion  {fRF}" : "");
		}
		#endregion

		#region Reduzierte Fläche

		/// <summary>
		/// Berechnet die reduzierte Fläche mit dem RF-Delegate entweder in Abhängigkeit von einem durch Spache definierten Source in VDAT oder als Vorgsbe.
		/// </summary>
		/// <param name="F">Fläche nach Berechnung</param>
		/// <param name="y">rechter Hochwert</param>
		/// <returns>Reduzierte Fläche</returns>
		/// <exception cref="RechnerException">Fehler aus Interpreter</exception>
		public static double RF(double F, double y)
		{
			try
			{
				return UseInterpreter(RFFunc) ? _FunctionInterpreters[RFFunc].GetResultAsDouble(new Dictionary<string, object>() { ["F"] = F, ["y"] = y }) : RFDelegate(F, y);
			}
			catch (MsgException ex)
			{
				throw new RechnerException($"Fehler in Formel {RFFunc}: " + ex.Message);
			}
		}

		private static double RF_UTM(double F, double y) => F / (0.9996 * 0.9996) * (1 - y * y / (6383000.0 * 6383000.0));

		private static double RF_GK(double F, double y) => F - F * y * y / (6381000.0 * 6381000.0);

		private static RFTyp RF_UTMDelegate { get; set; } = RF_UTM;

		private static RFTyp RF_GKDelegate { get; set; } = RF_GK;

		private static RFTyp RFDelegate { get; set; } = RFDefault;
		static private double RFDefault(double F, double y) => F;
		private static string RFFunc { get; set; } = "RF";
		#endregion

		#region Fehlergrenzen

		/// <summary>
		/// Berechnet die Fehlergrenze D mit dem D-Delegate entweder in Abhängigkeit von einem durch Spache definierten Source in VDAT oder als Vorgsbe.
		/// </summary>
		/// <param name="s">Strrecke nach Berechnung</param>
		/// <returns>Fehlergrenze</returns>
		/// <exception cref="RechnerException">Fehler aus Interpreter</exception>
		public static double D(double s)
		{
			try
			{
				return UseInterpreter("D") ? _FunctionInterpreters["D"].GetResultAsDouble(new Dictionary<string, object>() { ["s"] = s }) : DDelegate(s);
			}
			catch (MsgException ex)
			{
				throw new RechnerException("Fehler in Formel D: " + ex.Message);
			}
		}

		private static DTyp DDelegate { get; set; } = DDefault;
		private static double DDefault(double s) => 0.05 + 0.0003 * s + 0.008 * Sqrt(s);  // D=

		/// <summary>
		/// Berechnet die Fehlergrenze DF mit dem DF-Delegate entweder in Abhängigkeit von einem durch Spache definierten Source in VDAT oder als Vorgsbe.
		/// </summary>
		/// <param name="F">Fläche nach Berechnung</param>
		/// <returns>Fehlergrenze</returns>
		/// <exception cref="RechnerException">Fehler aus Interpreter</exception>
		public static double DF(double F)
		{
			try
			{
				return UseInterpreter("DF") ? _FunctionInterpreters["DF"].GetResultAsDouble(new Dictionary<string, object>() { ["F"] = F }) : DFDelegate(F);
			}
			catch (MsgException ex)
			{
				throw new RechnerException("Fehler in Formel DF: " + ex.Message);
			}
		}

		private static DFTyp DFDelegate { get; set; } = DFDefault;
		private static double DFDefault(double F) => 0.0003 * F + 0.2 * Sqrt(F);  // DF=

		/// <summary>
		/// Berechnet die Fehlergrenze FW mit dem FW-Delegate entweder in Abhängigkeit von einem durch Spache definierten Source in VDAT oder als Vorgsbe.
		/// </summary>
		/// <param name="s">Strecke nach Berechnung</param>
		/// <param name="n">Punktanzahl einbezogen im Polygonzug</param>
		/// <returns>Fehlergrenze</returns>
		/// <exception cref="RechnerException">Fehler aus Interpreter</exception>
		public static double FW(double s, int n)
		{
			try
			{
				return UseInterpreter("FW") ? _FunctionInterpreters["FW"].GetResultAsDouble(new Dictionary<string, object>() { ["s"] = s, ["n"] = n }) : FWDelegate(s, n);
			}
			catch (MsgException ex)
			{
				throw new RechnerException("Fehler in Formel FW: " + ex.Message);
			}
		}

		private static FWTyp FWDelegate { get; set; } = FWDefault;
		private static double FWDefault(double s, int n) => (1 + 150 / s * (n - 1) * Sqrt(n)) / 100;  // FW=

		/// <summary>
		/// Berechnet die Fehlergrenze FL mit dem FL-Delegate entweder in Abhängigkeit von einem durch Spache definierten Source in VDAT oder als Vorgsbe.
		/// </summary>
		/// <param name="S">Strecke nach Berechnung</param>
		/// <returns>Fehlergrenze</returns>
		/// <exception cref="RechnerException">Fehler aus Interpreter</exception>
		public static double FL(double S)
		{
			try
			{
				return UseInterpreter("FL") ? _FunctionInterpreters["FL"].GetResultAsDouble(new Dictionary<string, object>() { ["S"] = S }) : FLDelegate(S);
			}
			catch (MsgException ex)
			{
				throw new RechnerException("Fehler in Formel FL: " + ex.Message);
			}
		}

		private static FLTyp FLDelegate { get; set; } = FLDefault;
		private static double FLDefault(double S) => 0.06 + 0.00015 * S + 0.004 * Sqrt(S);  // FL=

		/// <summary>
		/// Berechnet die Fehlergrenze FQ mit dem FQ-Delegate entweder in Abhängigkeit von einem durch Spache definierten Source in VDAT oder als Vorgsbe.
		/// </summary>
		/// <param name="S">Strecke nach Berechnung</param>
		/// <param name="n">Punktanzahl einbezogen im Polygonzug</param>
		/// <returns>Fehlergrenze</returns>
		/// <exception cref="RechnerException">Fehler aus Interpreter</exception>
		public static double FQ(double S, int n)
		{
			try
			{
				return UseInterpreter("FQ") ? _FunctionInterpreters["FQ"].GetResultAsDouble(new Dictionary<string, object>() { ["S"] = S, ["n"] = n }) : FQDelegate(S, n);
			}
			catch (MsgException ex)
			{
				throw new RechnerException("Fehler in Formel FQ: " + ex.Message);
			}
		}

		private static FQTyp FQDelegate { get; set; } = FQDefault;
		private static double FQDefault(double S, int n) => 0.06 + 0.00007 * S + 0.007 * n * Sqrt(n);    // FQ=
		#endregion

		#region M0

		/// <summary>
		/// Berechnet den Skalierungsfaktor M0 mit dem M0-Delegate entweder in Abhängigkeit von einem durch Spache definierten Source in VDAT oder als Vorgsbe.
		/// </summary>
		/// <param name="y">rechter Hochwert</param>
		/// <returns>Skalierungsfaktor M0</returns>
		/// <exception cref="RechnerException">Fehler aus Interpreter</exception>
		public static double M0(double y)
		{
			try
			{
				var result = UseInterpreter(M0Func) ? _FunctionInterpreters[M0Func].GetResultAsDouble(new Dictionary<string, object>() { ["y"] = y }) : M0Delegate(y);
				return result == 0 ? 1 : result;
			}
			catch (MsgException ex)
			{
				throw new RechnerException($"Fehler in Formel {M0Func}: " + ex.Message);
			}
		}

		private static M0Typ M0_UTMDelegate { get; set; } = M0_UTM;

		private static M0Typ M0_GKDelegate { get; set; } = M0_GK;

		private static M0Typ M0Delegate { get; set; } = M0Default;

		private static string M0Func { get; set; } = "M0";

		private static double M0_UTM(double y) => 0.9996 * (1 + y * y / (2 * 6383000.0 * 6383000.0));
		private static double M0_GK(double y) => 1;
		private static double M0Default(double y) => 1;
		#endregion

		#region Compiler
		private static bool UseInterpreter(string func)
		{
			/// Sicherheitshalber auf ausgeführten Compile warten zumindest wenn noch Running (prüfen vor Ausführen)!
			if (_CompileStatus == CompileStatus.Running)
			{
				int i = 0;
				for (; i < 10; i++)
				{
					if (_CompileStatus != CompileStatus.Running)
						break;
					_ILibIO?.FlashMessage("Übersetze Funktionen " + "".PadLeft(i, '.'));
					Thread.Sleep(1000);
				}
				if (_CompileStatus == CompileStatus.Running)
				{
					_ILibIO?.ShowMessage($"Übersetzen der Funktionen aus den Einstellungen wurde nach {i} Sekunden abgebrochen.");
					_CompileStatus = CompileStatus.NotAvailNoNeedFailed;
				}
			}
			return _CompileStatus == CompileStatus.NotAvailNoNeedFailed && _FunctionInterpreters.ContainsKey(func);
		}

		public static async Task CompilePreferencesAsync(PreferenceManager preferenceManager)
		{
			_CompileStatus = CompileStatus.NotAvailNoNeedFailed;
			/// Vorgaben zuerst, damit aus den Einstellungen gelöschte Funktionen nicht weiter gelten.
			RF_UTMDelegate = RF_UTM; RF_GKDelegate = RF_GK; RFDelegate = RFDefault;
			DDelegate = DDefault; DFDelegate = DFDefault; FWDelegate = FWDefault; FLDelegate = FLDefault; FQDelegate = FQDefault;
			M0_UTMDelegate = M0_UTM; M0_GKDelegate = M0_GK; M0Delegate = M0Default;
			try
			{
				var src = GetPreferenceFunctionSource(preferenceManager);
				if (_FunctionInterpreters.Count > 0 && !OperatingSystem.IsAndroid())
				{
					_CompileStatus = CompileStatus.Running;
					var success = await Task.Run(() => _RoslynCompile.CompileSourcecode(src));
					if (_CompileStatus == CompileStatus.Running)
					{
						if (success)
						{
							if (typeof(RechnerFunktionen).FullName is string ns)
							{
								_RoslynCompile.CreateType(ns);
								MethodInfo? mi;
								if ((mi = _RoslynCompile.GetMethodInfo("RF_UTM")) is not null) RF_UTMDelegate = (RFTyp)Delegate.CreateDelegate(typeof(RFTyp), mi);
								if ((mi = _RoslynCompile.GetMethodInfo("RF_GK")) is not null) RF_GKDelegate = (RFTyp)Delegate.CreateDelegate(typeof(RFTyp), mi);
								if ((mi = _RoslynCompile.GetMethodInfo("RF")) is not null) RFDelegate = (RFTyp)Delegate.CreateDelegate(typeof(RFTyp), mi);
								if ((mi = _RoslynCompile.GetMethodInfo("D")) is not null) DDelegate = (DTyp)Delegate.CreateDelegate(typeof(DTyp), mi);
								if ((mi = _RoslynCompile.GetMethodInfo("DF")) is not null) DFDelegate = (DFTyp)Delegate.CreateDelegate(typeof(DFTyp), mi);
								if ((mi = _RoslynCompile.GetMethodInfo("FW")) is not null) FWDelegate = (FWTyp)Delegate.CreateDelegate(typeof(FWTyp), mi);
								if ((mi = _RoslynCompile.GetMethodInfo("FL")) is not null) FLDelegate = (FLTyp)Delegate.CreateDelegate(typeof(FLTyp), mi);
								if ((mi = _RoslynCompile.GetMethodInfo("FQ")) is not null) FQDelegate = (FQTyp)Delegate.CreateDelegate(typeof(FQTyp), mi);
								if ((mi = _RoslynCompile.GetMethodInfo("M0_UTM")) is not null) M0_UTMDelegate = (M0Typ)Delegate.CreateDelegate(typeof(M0Typ), mi);
								if ((mi = _RoslynCompile.GetMethodInfo("M0_GK")) is not null) M0_GKDelegate = (M0Typ)Delegate.CreateDelegate(typeof(M0Typ), mi);
								if ((mi = _RoslynCompile.GetMethodInfo("M0")) is not null) M0Delegate = (M0Typ)Delegate.CreateDelegate(typeof(M0Typ), mi);
							}
							_ILibIO?.FlashMessage("Übersetzen OK.");
							_CompileStatus = CompileStatus.Successful;
						}
						else
						{
							foreach (var fail in _RoslynCompile.EnumFailures())
								_ILibIO?.ShowMessage(fail);
							_CompileStatus = CompileStatus.NotAvailNoNeedFailed;
						}
					}
				}
			}
			catch (Exception ex)
			{
				_CompileStatus = CompileStatus.NotAvailNoNeedFailed;
				_ILibIO?.ShowMessage("Fehler beim Übersetzen der Funktionen aufgetreten.", ex);
			}
		}

		private static string GetPreferenceFunctionSource(PreferenceManager preferenceManager)
		{
			List<string> lines;
			_FunctionInterpreters.Clear();
			lines = [.. GetDefaultFunctionSource().Split(Environment.NewLine)];
			char c;
			foreach (var f in "RF_UTM,RF_GK,RF,D,DF,FW,FL,FQ,M0_UTM,M0_GK,M0".Split(','))
			{
				if (preferenceManager.TryGetPreference(f, out var pref))
				{
					for (int i = 0; i < lines.Count; i++)
					{
						if (lines[i].Contains(f + "="))
						{
							string s;
							var value = pref.ValueToString;
							if (!string.IsNullOrEmpty(value))
							{
								int j = value.IndexOf("//");
								if (j < 0)
									j = value.Length;
								while (--j >= 0)
								{
									if ((c = value[j]).Equals(';'))
										break;
									else if (!char.IsWhiteSpace(c))
									{
										value = value.Insert(++j, ";");
										break;
									}
								}

								var setFunc = lines[i];
								var i0 = lines[i].IndexOf("=>") + 2;
								var oldFunc = setFunc[i0..lines[i].IndexOf(';')];

								var newSrc = value[..j];
								var newFunc = new string(oldFunc.Where(c => !char.IsWhiteSpace(c)).ToArray());

								if (!new string(newSrc.Where(c => !char.IsWhiteSpace(c)).ToArray()).Equals(newFunc))
								{
									var fi = new FunctionInterpreter(newSrc);
									if (fi.Validate(out var info))
									{
										lines[i] = "=> " + value;
										_FunctionInterpreters.Add(f, fi);
									}
									else
										_ILibIO?.ShowMessage($"Fehler in Funktion '{f}={newSrc}': " + info);
									break;
								}
							}
						}
					}
				}
			}
			return string.Join(Environment.NewLine, lines);
		}

		private static string GetDefaultFunctionSource() => @"
			using System;
			using static System.Math;
			namespace CaldeLor.Vdat.Base
			{
				internal class RechnerFunktionen
				{
					// Reduzierte Fläche UTM32 (Default): F / (0.9996 * 0.9996) * (1 - y * y / (6383000.0 * 6383000.0))
					public static double RF_UTM(double F, double y)
						=> F / 0.99920016 * (1 - y * y / 40742689000000.0);	// RF_UTM=

					// Reduzierte Fläche Gauß-Krüger Streifen 2: F - F * y * y / (6381000.0 * 6381000.0);
					public static double RF_GK(double F, double y)
						=> F - F * y * y / 40717161000000;	// RF_GK=

					// Reduzierte Fläche Sonstige
					public static double RF(double F, double y)
						=> F;	// RF=

					// Fehlergrenzen für Längenmessungen aus Fortführungserlaß II  i.d.F. v. 28.2.1989
					public static double D(double s)
						=> 0.05 + 0.0003 * s + 0.008 * Sqrt(s);	// D=

					// Fehlergrenzen für Flächenermittlungen aus Fortführungserlaß II  i.d.F. v. 28.2.1989
					public static double DF(double F)
						=> 0.0003 * F + 0.2 * Sqrt(F);	// DF=

					// Fehlergrenzen für den Winkelabschlußfehler (W) bei Polygonzügen aus Vermessungspunkterlaß I  i.d.F. v. 15.5.1980
					public static double FW(double s, int n)
						=> (1.0 + 150 / s * (n - 1) * Sqrt(n)) / 100;	// FW=

					// Fehlergrenzen für den Längsfehler (L) bei Polygonzügen aus Vermessungspunkterlaß I  i.d.F. v. 15.5.1980
					public static double FL(double S)
						=> 0.06 + 0.00015 * S + 0.004 * Sqrt(S);	// FL=

					// Fehlergrenzen für den Querfehler (Q) bei Polygonzügen aus Vermessungspunkterlaß I  i.d.F. v. 15.5.1980
					public static double FQ(double S, int n)
						=> 0.06 + 0.00007 * S + 0.007 * n * Sqrt(n);	// FQ=

                    // Maßstabsfaktor UTM: M0 = (1 + y * y / (2 * 6383000.0 * 6383000.0)) * 0.9996
					public static double M0_UTM(double y)
                        => 0.9996 * (1 + y * y / 81485378000000.0);  // M0_UTM=

                    // Maßstabsfaktor Gauß-Krüger
					public static double M0_GK(double y)
                        => 1.0;  // M0_GK=

                    // Maßstabsfaktor Sonstige
					public static double M0(double y)
                        => 1.0;  // M0=
				}
			}";
		#endregion

		private enum CompileStatus { NotAvailNoNeedFailed, Running, Successful }

	}
}
