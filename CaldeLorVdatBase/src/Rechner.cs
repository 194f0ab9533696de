/*
 * Runs survey computations that share one current base line: an inner point KoordA and an outer
 * point KoordE, from which the distance and the Richtungswinkel are computed on demand and cached
 * until either point changes. Each task builds on that pair: tape scale, orthogonal points, areas,
 * line intersections, a Helmert transformation, polar set-out, arc intersections, traverse
 * adjustment, free station, resection and forward intersection. The tasks share mutable state, so
 * the order of calls matters: the line and its readings, then a parameter step, then the points.
 * That state is the base line, the readings AnlMass/EndMassGem, the parameters O/A, Massstab and a
 * lazily computed M0 factor. Angles are in the unit set by Winkelmode, converted through Rho.
 */
#nullable disable

using System;
using System.Collections.Generic;
using CaldeLor.Lib.TechMath;

namespace CaldeLor.Vdat.Base;

internal class Rechner
{
    #region Winkelmodus

    public enum WinkelmodeTypes
    {
        Rad,
        Deg,
        Gon
    }

    private WinkelmodeTypes _Winkelmode;
    /// <summary>
    /// Angle units per radian for the current mode: RadToGrad multiplies by it and GradToRad
    /// divides by it, so in Rad mode it is 1.
    /// </summary>
    private AccuracyValue Rho;
    public WinkelmodeTypes Winkelmode
    {
        get => _Winkelmode;
        set
        {
            _Winkelmode = value;
            // The switch covers every declared mode; a value cast from an undeclared integer
            // leaves Rho at its previous value.
            switch (_Winkelmode)
            {
                case WinkelmodeTypes.Gon:
                    Rho = AccuracyValue.RhoGon;
                    break;
                case WinkelmodeTypes.Deg:
                    Rho = AccuracyValue.RhoDeg;
                    break;
                case WinkelmodeTypes.Rad:
                    Rho = new AccuracyValue(1.0, 0);
                    break;
            }
        }
    }

    #endregion Winkelmodus

    #region Genauigkeit

    /// <summary>
    /// Significant digits are six plus the coordinate decimals, so 9 with the default of 3.
    /// </summary>
    public int Wirkstellen { get => 6 + Koordinatengenauigkeit; }

    public int Koordinatengenauigkeit { get; set; } = 3;
    public int Winkelgenauigkeit { get; set; } = 4;
    public int Laengengenauigkeit { get; set; } = 2;

    #endregion Genauigkeit

    #region Datenblock

    /// <summary>
    /// Both texts stay empty until M0 first computes the factor, which fills them.
    /// </summary>
    public string KoordinatensystemAktuell { get; private set; } = string.Empty;
    public string M0_RFAktuell { get; private set; } = string.Empty;

    #endregion Datenblock

    public Rechner() => Init();

    /// <summary>
    /// Writes the backing fields of A and E directly, so the setters' side effects (zeroing
    /// AnlMass, marking the cache stale) do not run here. _M0 is zeroed only when no factor was
    /// configured elsewhere, which makes the next M0 call recompute it.
    /// </summary>
    public void Init()
    {
        Winkelmode = WinkelmodeTypes.Gon;
        _KoordA = default;
        _KoordE = default;
        if (!RechnerFunktionen.M0Konfiguriert)
        {
            _M0 = AccuracyValue.Null;
        }
    }

    #region Grundfunktionen

    private Coordinate _KoordA;
    /// <summary>
    /// innere Koordinate (A)
    /// </summary>
    public Coordinate KoordA { get => _KoordA; private set { _KoordA = value; AnlMass = AccuracyValue.Null; AE_Neu = true; } }

    private Coordinate _KoordE;
    /// <summary>
    /// äußere Koordinate (E)
    /// </summary>
    public Coordinate KoordE { get => _KoordE; private set { _KoordE = value; AE_Neu = true; } }

    /// <summary>
    /// A is assigned before E; the A setter zeroes AnlMass, and either setter invalidates the
    /// cached distance and angle.
    /// </summary>
    public void SetAE(Coordinate cA, Coordinate cE) { KoordA = cA; KoordE = cE; }

    /// <summary>
    /// Differences are always E minus A, so swapping the points flips both signs.
    /// </summary>
    public AccuracyValue DeltaRechts { get => KoordE.Rechts - KoordA.Rechts; }

    public AccuracyValue DeltaHoch { get => KoordE.Hoch - KoordA.Hoch; }

    private AccuracyValue _Strecke;
    /// <summary>
    /// innere Strecke (a)
    /// </summary>
    public AccuracyValue Strecke
    {
        get
        {
            // Recomputes only when A or E changed since the last calculation; StrRtwAE throws if
            // the two points coincide.
            if (AE_Neu) { StrRtwAE(); }
            return _Strecke;
        }
    }

    private AccuracyValue _Richtungswinkel;
    // innerer Richtungswinkel (g)
    public AccuracyValue Richtungswinkel
    {
        get
        {
            if (AE_Neu) { StrRtwAE(); }
            return _Richtungswinkel;
        }
    }

    /// <summary>
    /// True until StrRtwAE or GSSetAEFromGerade fills the cache; the A and E setters set it again.
    /// </summary>
    private bool AE_Neu = true;

    /// <summary>
    /// RnachP takes the Hoch difference first and returns distance, then angle in radians. The
    /// angle is converted to the current unit and wrapped, and the distance is divided by M0 at A's
    /// Rechts value. For A = (0,0) and E = (3,4) with M0 = 1 the distance is 5.
    /// </summary>
    private void StrRtwAE()
    {
        AccuracyValue dr = DeltaRechts, dh = DeltaHoch;
        if (dr == 0.0 && dh == 0.0)
        {
            throw new RechnerException("Strecke = 0!");
        }
        (AccuracyValue sstr, AccuracyValue winkel) = AccuracyValue.RnachP(dh, dr);
        _Richtungswinkel = CorrectWinkel(RadToGrad(winkel));
        _Strecke = sstr / M0(KoordA.Rechts);
        AE_Neu = false;
    }

    #endregion Grundfunktionen

    #region Maßstab zeichnen

    /// <summary>
    /// Start reading of the tape on the line; reset to zero whenever KoordA is assigned.
    /// </summary>
    public AccuracyValue AnlMass { get; set; }

    private AccuracyValue _EndMassGem;
    /// <summary>
    /// Setting the measured end reading recomputes the scale as measured span over computed length,
    /// reading Strecke and so possibly recomputing the cache. With AnlMass 0, a measurement of
    /// 100.02 and Strecke 100, Massstab becomes 1.0002.
    /// </summary>
    public AccuracyValue EndMassGem { get => _EndMassGem; set { _EndMassGem = value; Massstab = (_EndMassGem - AnlMass) / Strecke; } }

    public AccuracyValue EndMassGer { get => AnlMass + Strecke; }

    /// <summary>
    /// Also overwritten by KTBerechneParameter, and read by PONeupunkt and PAPunkt as a distance
    /// scale.
    /// </summary>
    public AccuracyValue Massstab { get; private set; }

    #endregion

    #region Restklaffung/Winkelübertragung

    /// <summary>
    /// Two parameters whose meaning depends on the step that set them last: KBBerechneParameter,
    /// UMBerechneParameter or KTBerechneParameter.
    /// </summary>
    public AccuracyValue O { get; private set; }
    public AccuracyValue A { get; private set; }

    #endregion

    #region Anschlussrichtung

    /// <summary>
    /// Measured direction toward E, used to orient directions in PONeupunkt and PAPunkt.
    /// </summary>
    public AccuracyValue Anschlussrichtung { get; set; }

    #endregion

    #region Berechne Fehler/Fehlergrenze

    /// <summary>
    /// Computed minus measured end reading: 100.00 computed against 100.02 measured gives -0.02.
    /// </summary>
    public AccuracyValue Fehler { get => EndMassGer - _EndMassGem; }

    public AccuracyValue Fehlergrenze { get => GetFehlergrenzeLaenge(Strecke); }

    /// <summary>
    /// The limit comes from RechnerFunktionen.D applied to the plain distance value and carries
    /// accuracy 0.
    /// </summary>
    private static AccuracyValue GetFehlergrenzeLaenge(AccuracyValue strecke) => new(RechnerFunktionen.D(strecke.Value), 0);

    #endregion

    #region Grundfunktionen

    public AccuracyValue GradToRad(AccuracyValue winkel) => winkel / Rho;

    public AccuracyValue RadToGrad(AccuracyValue rad) => rad * Rho;

    /// <summary>
    /// Adds or removes one full turn at most, which is 400 in gon. So -10 becomes 390 and 410
    /// becomes 10, but 810 only becomes 410, and exactly 400 is returned unchanged.
    /// </summary>
    public AccuracyValue CorrectWinkel(AccuracyValue winkel)
    {
        AccuracyValue Rho2 = AccuracyValue.PIm2 * Rho;
        if (winkel < 0) { winkel += Rho2; }
        else if (winkel > Rho2) { winkel -= Rho2; }
        return winkel;
    }

    /// <summary>
    /// Reduces a slope distance by the sine of the zenith angle; at 100 gon zenith the distance is
    /// unchanged.
    /// </summary>
    public AccuracyValue Horizontalstrecke(AccuracyValue sstr, AccuracyValue zenit) => sstr * AccuracyValue.Sin(GradToRad(zenit));

    /// <summary>
    /// Distance of y from 500000 within its million band: 3612345 gives y % 1000000 = 612345 and a
    /// result of 112345.
    /// </summary>
    public static double AbstandVomHauptmeridian(double y) => Math.Abs(500000 - y % 1000000);

    private AccuracyValue _M0;
    /// <summary>
    /// Reduktionsfaktor
    /// </summary>
    public AccuracyValue M0(AccuracyValue y)
    {
        // A zero _M0 means the factor has not been computed yet. Only the first call's y is used:
        // it selects the coordinate system, and later calls return the cached factor whatever y
        // they pass.
        if (_M0 == 0)
        {
            M0_RFAktuell = RechnerFunktionen.KonfiguriereKoordinatensystem(y.Value);
            // The meridian distance is rounded to the coordinate decimals before the factor is
            // computed from it.
            double d = Math.Round(AbstandVomHauptmeridian(y.Value), Koordinatengenauigkeit);
            KoordinatensystemAktuell = RechnerFunktionen.KoordinatensystemAktuell.ToString();
            M0Aktuell = _M0.Value = RechnerFunktionen.M0(d);
        }
        return _M0;
    }
    public double M0Aktuell { get; private set; }

    #endregion Grundfunktionen

    #region Koordinaten bestimmen

    public AccuracyValue KBRechts { get; private set; }
    public AccuracyValue KBHoch { get; private set; }

    public void KBBerechneParameter()
    {
        // Measured span between the readings, scaled by M0. O and A become the Rechts and Hoch
        // differences per unit of that span, so SetAE, AnlMass and EndMassGem must be set first.
        AccuracyValue h = (EndMassGem - AnlMass) * M0(KoordA.Rechts);
        O = DeltaRechts / h;
        A = DeltaHoch / h;
    }

    /// <summary>
    /// hoch is a reading along the line and rechts an offset from it. For A = (0,0), E = (0,100),
    /// readings 0 to 100 and M0 = 1, the parameters are O = 0 and A = 1. Input hoch 50 and rechts
    /// 10 then gives (10, 50).
    /// </summary>
    public Coordinate KBNeupunkt(AccuracyValue rechts, AccuracyValue hoch)
    {
        KBRechts = rechts;
        KBHoch = hoch;

        AccuracyValue z = (hoch - AnlMass) * M0(KoordA.Rechts);
        AccuracyValue o = O;
        AccuracyValue a = A;
        // The offset is scaled only after being stored in KBRechts, so that property keeps the
        // unscaled input.
        rechts *= M0(KoordA.Rechts);
        AccuracyValue rn = KoordA.Rechts + (o * z) + (a * rechts);
        AccuracyValue hn = KoordA.Hoch + (a * z) - (o * rechts);
        return new(rn, hn);
    }

    #endregion

    #region Fläche bestimmen

    private Coordinate _FBStartKoord;
    /// <summary>
    /// Resets the start and the follow point to the same point, zeroes the area and the point
    /// count. Because FBn becomes 0, the next running-mean update discards the old
    /// FBmittlererRechtswert.
    /// </summary>
    public Coordinate FBStartKoord { get => _FBStartKoord; set { _FBStartKoord = _FBFolgeKoord = value; AnlMass = AccuracyValue.Null; _FBFlaechem2 = AccuracyValue.Null; FBn = 0; } }

    private Coordinate _FBFolgeKoord;
    /// <summary>
    /// The previous follow point becomes A and the new one becomes E, so each boundary edge becomes
    /// the current line. The radius is cleared, so an arc radius must be set after each follow
    /// point and before FBBerechneFolgepunkt.
    /// </summary>
    public Coordinate FBFolgeKoord { get => _FBFolgeKoord; set { KoordA = _FBFolgeKoord; KoordE = _FBFolgeKoord = value; FBRadius = AccuracyValue.Null; } }

    public AccuracyValue FBSpanneGer { get => EndMassGer; }

    public AccuracyValue FBSpanneGem { get => EndMassGem; set { EndMassGem = value; } }

    /// <summary>
    /// The sign of the radius sets the sign of alpha and so of the segment area; only its magnitude
    /// is checked against the chord.
    /// </summary>
    public AccuracyValue FBRadius { get; set; }

    /// <summary>
    /// Segment*2
    /// </summary>
    private AccuracyValue _FBSegm2;

    /// <summary>
    /// gesamte Fläche * 2
    /// </summary>
    private AccuracyValue _FBFlaechem2;

    private int FBn;
    private double FBmittlererRechtswert;

    public void FBBerechneFolgepunkt()
    {
        if (FBRadius != 0)
        {
            if (AccuracyValue.Abs(FBRadius) < Strecke / 2)
            {
                throw new RechnerException("Radius < Sehne");
            }
            AccuracyValue alpha = AccuracyValue.Asin(_Strecke / (FBRadius * 2)) * 2;             // Segmentwinkel
            AccuracyValue radius = FBRadius * M0(KoordA.Rechts);
            _FBSegm2 = (alpha - AccuracyValue.Sin(alpha)) * radius * radius;              // Segmentfläche * 2
            _FBFlaechem2 += _FBSegm2;
        }
        // Adds the cross product of A and E relative to the start point, which is twice the
        // triangle's area. Start (0,0), A = (0,10) and E = (10,10) as (Rechts, Hoch) add 10·10 -
        // 0·10 = 100, a triangle of 50.
        _FBFlaechem2 += (KoordA.Hoch - FBStartKoord.Hoch) * (KoordE.Rechts - FBStartKoord.Rechts) - (KoordA.Rechts - FBStartKoord.Rechts) * (KoordE.Hoch - FBStartKoord.Hoch);
        // Running mean of A's Rechts values, with the old count as weight and the incremented
        // count as divisor: a mean of 100 over one point plus 200 gives (100·1 + 200)/2 = 150.
        FBmittlererRechtswert = ((FBmittlererRechtswert * FBn++) + KoordA.Rechts.Value) / (FBn);
    }

    public AccuracyValue FBSeg { get => _FBSegm2 / 2; }
    public AccuracyValue FBFlaeche { get => _FBFlaechem2 / 2; }

    /// <summary>
    /// True for the GK and UTM systems; for any other system it is true only when A's Rechts value
    /// exceeds 100000.
    /// </summary>
    public bool FBZuReduzieren
    {
        get
        {
            // Zylinderprojektion
            if (RechnerFunktionen.KoordinatensystemAktuell != RechnerFunktionen.Koordinatensystem.GK && RechnerFunktionen.KoordinatensystemAktuell != RechnerFunktionen.Koordinatensystem.UTM)
            {
                return KoordA.Rechts.Value > 100000;
            }
            return true;
        }
    }

    /// <summary>
    /// Reduces the area with RF, using the mean Rechts value's distance from the central meridian,
    /// and keeps the area's accuracy.
    /// </summary>
    public AccuracyValue FBFlaecheReduziert { get => new(RechnerFunktionen.RF(FBFlaeche.Value, AbstandVomHauptmeridian(FBmittlererRechtswert)), FBFlaeche.Accuracy); }

    public AccuracyValue FBFehlergrenze { get => FBGetFehlergrenzeFlaeche(AccuracyValue.Abs(FBFlaeche)); }

    private static AccuracyValue FBGetFehlergrenzeFlaeche(AccuracyValue flaeche) => new(RechnerFunktionen.DF(flaeche.Value), 0);

    #endregion Flaeche bestimmen

    #region Geradenschnitt

    /// <summary>
    /// One stored line: its points, readings, cached distance and angle, an optional pivot D, a
    /// rotation and an offset. Pr/Ph hold a point on the shifted line and Pdr/Pdh its unit
    /// direction.
    /// </summary>
    private struct Gerade
    {
        public Coordinate CoordinateA;
        public Coordinate CoordinateE;
        public Coordinate? CoordinateD;
        public AccuracyValue AnlMass;
        public AccuracyValue EndMassGem;
        public AccuracyValue Strecke;
        public AccuracyValue Richtungswinkel;
        public AccuracyValue Drehwinkel;
        public AccuracyValue Abstand;
        public AccuracyValue Pr;
        public AccuracyValue Pdr;
        public AccuracyValue Ph;
        public AccuracyValue Pdh;
    }

    /// <summary>
    /// Exactly two slots, indices 0 and 1; other indices throw.
    /// </summary>
    private readonly Gerade[] GSGeraden = new Gerade[2];

    public AccuracyValue GSSchnittwinkel { get; private set; }

    /// <summary>
    /// Restores line idx as A/E, derives the UM parameters and returns cs as offset (Rechts) and
    /// reading (Hoch) on that line.
    /// </summary>
    public Coordinate GSAbsOrd(int idx, Coordinate cs)
    {
        GSSetAEFromGerade(idx);
        UMBerechneParameter();
        return UMPunkt(cs);
    }

    /// <summary>
    /// Snapshots the current line. StrRtwAE is called directly, so the cache is refreshed even when
    /// it was valid, and it throws when A equals E.
    /// </summary>
    public void GSSetGeradeFromAE(int idx, Coordinate? cD, AccuracyValue drehwinkel, AccuracyValue abstand)
    {
        GSGeraden[idx].CoordinateA = KoordA;
        GSGeraden[idx].CoordinateE = KoordE;
        GSGeraden[idx].AnlMass = AnlMass;
        GSGeraden[idx].EndMassGem = EndMassGem;
        StrRtwAE();
        GSGeraden[idx].Strecke = _Strecke;
        GSGeraden[idx].Richtungswinkel = _Richtungswinkel;
        GSGeraden[idx].CoordinateD = cD;
        GSGeraden[idx].Drehwinkel = drehwinkel;
        GSGeraden[idx].Abstand = abstand;
    }

    /// <summary>
    /// KoordA zeroes AnlMass, so AnlMass is restored after it. The EndMassGem setter recomputes
    /// Massstab as a side effect, and the stored distance and angle then overwrite the cache and
    /// mark it valid.
    /// </summary>
    private void GSSetAEFromGerade(int idx)
    {
        KoordA = GSGeraden[idx].CoordinateA;
        KoordE = GSGeraden[idx].CoordinateE;
        AnlMass = GSGeraden[idx].AnlMass;
        EndMassGem = GSGeraden[idx].EndMassGem;
        _Strecke = GSGeraden[idx].Strecke;
        _Richtungswinkel = GSGeraden[idx].Richtungswinkel;
        AE_Neu = false;
    }

    /// <summary>
    /// Rotates each line by its Drehwinkel and shifts it sideways by Abstand·M0 from D, or from E
    /// if there is no D. A zero cross product of the two directions means parallel lines and
    /// returns an empty list; otherwise the list holds one point.
    /// </summary>
    public List<Coordinate> GSBerechneSchnittpunkt()
    {
        List<Coordinate> result = new();
        AccuracyValue sstr = new(1.0, 0);
        AccuracyValue cr, ch, denominator;
        for (int idx = 0; idx <= 1; ++idx)
        {
            AccuracyValue angle = GradToRad(GSGeraden[idx].Richtungswinkel + GSGeraden[idx].Drehwinkel);
            if (GSGeraden[idx].CoordinateD is Coordinate cd)
            {
                cr = cd.Rechts;
                ch = cd.Hoch;
            }
            else
            {
                cr = GSGeraden[idx].CoordinateE.Rechts;
                ch = GSGeraden[idx].CoordinateE.Hoch;
            }
            // M0 is taken at the current KoordA, not at the stored line's A.
            AccuracyValue abstand = GSGeraden[idx].Abstand * M0(KoordA.Rechts);
            GSGeraden[idx].Pr = cr + (abstand * AccuracyValue.Cos(angle));
            GSGeraden[idx].Ph = ch - (abstand * AccuracyValue.Sin(angle));
            (GSGeraden[idx].Pdh, GSGeraden[idx].Pdr) = AccuracyValue.PnachR(sstr, angle);
        }
        denominator = (GSGeraden[0].Pdr * GSGeraden[1].Pdh) - (GSGeraden[0].Pdh * GSGeraden[1].Pdr);
        if (denominator != 0)
        {
            AccuracyValue d2 = (((GSGeraden[0].Ph - GSGeraden[1].Ph) + GSGeraden[1].Pdh) * GSGeraden[1].Pdr - ((GSGeraden[0].Pr - GSGeraden[1].Pr) + GSGeraden[1].Pdr) * GSGeraden[1].Pdh) / denominator;
            cr = GSGeraden[0].Pr + d2 * GSGeraden[0].Pdr;
            ch = GSGeraden[0].Ph + d2 * GSGeraden[0].Pdh;
            Coordinate schnittpunkt = new(cr, ch);
            result.Add(schnittpunkt);
            // The difference of the rotated directions is wrapped and folded into at most half a
            // turn: 350 gon becomes 50.
            GSSchnittwinkel = GSGeraden[0].Richtungswinkel + GSGeraden[0].Drehwinkel - GSGeraden[1].Richtungswinkel - GSGeraden[1].Drehwinkel;
            GSSchnittwinkel = CorrectWinkel(GSSchnittwinkel);
            if (GSSchnittwinkel > RadToGrad(AccuracyValue.PI))
            {
                GSSchnittwinkel = RadToGrad(AccuracyValue.PIm2) - GSSchnittwinkel;
            }
        }
        return result;
    }

    #endregion Geradenschnitt

    #region Umrechnung um den Punkt A
    /// <summary>
    /// = Koordinatentransformation 4 Parameter
    /// = Drehstreckung um den Punkt A
    /// </summary>

    public void UMBerechneParameter()
    {
        if (AE_Neu) { StrRtwAE(); }
        AccuracyValue dm = EndMassGem - AnlMass;
        AccuracyValue sstr2 = _Strecke * _Strecke;
        AccuracyValue f = dm / (sstr2 * M0(KoordA.Rechts));
        O = DeltaRechts * f;
        A = DeltaHoch * f;
    }

    /// <summary>
    /// Inverse of KBNeupunkt: rotates the vector from A into the line, divides by M0 and adds
    /// AnlMass to the along-line part. Using the parameters above, point (10,50) gives offset 10
    /// and reading 50.
    /// </summary>
    public Coordinate UMPunkt(Coordinate c)
    {
        AccuracyValue o = O;
        AccuracyValue a = A;
        AccuracyValue drn = c.Rechts - KoordA.Rechts;
        AccuracyValue dhn = c.Hoch - KoordA.Hoch;
        return new((a * drn - o * dhn) / M0(KoordA.Rechts), (o * drn + a * dhn) / M0(KoordA.Rechts) + AnlMass);
    }

    #endregion Umrechnung

    #region Koordinatentransformation

    /// <summary>
    /// 4 keeps the fitted scale; 3 forces scale 1.
    /// </summary>
    public int KTParameter { get; private set; }

    public AccuracyValue KTVerdrehung { get; set; }

    private readonly List<KTIdentPunkteRestKlaffung> KTIdentPunkteRestKlaffungen = new();

    /// <summary>
    /// Running means of source (KTs, KTt) and target (KTq, KTr) coordinates relative to the first
    /// pair; they serve as centroids.
    /// </summary>
    private AccuracyValue KTs, KTt, KTq, KTr;

    /// <summary>
    /// A source point A, target point N and the residual V, which stays default until
    /// KTBerechneParameter runs.
    /// </summary>
    private class KTIdentPunkteRestKlaffung
    {
        public Coordinate A { get; }
        public Coordinate N { get; }
        public Coordinate V { get; private set; }
        public KTIdentPunkteRestKlaffung(Coordinate cA, Coordinate cN) { A = cA; N = cN; }
        public void SetV(Coordinate c) { V = c; }
    }

    public IEnumerable<Coordinate> KTRestklaffungen()
    {
        foreach (KTIdentPunkteRestKlaffung kt in KTIdentPunkteRestKlaffungen)
        {
            yield return kt.V;
        }
    }

    public AccuracyValue KTMiKooFehler { get; private set; }

    public AccuracyValue KTMiLaeFehler { get; private set; }

    /// <summary>
    /// Also called by FSInit and by PZBerechnePolygonzug, so these tasks share one list of pairs.
    /// </summary>
    public void KTInit() => KTIdentPunkteRestKlaffungen.Clear();

    public void KTAddIdentPunkte(Coordinate cA, Coordinate cN) => KTIdentPunkteRestKlaffungen.Add(new(cA, cN));

    public int KTCountIdentPunkte { get => KTIdentPunkteRestKlaffungen.Count; }

    /// <summary>
    /// Needs at least two pairs. The first pair is the origin for all sums, which keeps the numbers
    /// small.
    /// </summary>
    public void KTBerechneParameter(int parameter)
    {
        KTParameter = parameter;
        
        // Koordinaten-Transformation (Helmert)
        
        if (KTCountIdentPunkte < 2)
        {
            throw new RechnerException("Mindestens 2 identische Punkte erforderlich.");
        }

        AccuracyValue aDr0, aDh0, nDr0, nDh0;
        aDr0 = KTIdentPunkteRestKlaffungen[0].A.Rechts;
        aDh0 = KTIdentPunkteRestKlaffungen[0].A.Hoch;
        nDr0 = KTIdentPunkteRestKlaffungen[0].N.Rechts;
        nDh0 = KTIdentPunkteRestKlaffungen[0].N.Hoch;

        double nKT = 0;
        foreach (KTIdentPunkteRestKlaffung kt in KTIdentPunkteRestKlaffungen)
        {
            // Running mean with weight m = n/(n+1): values 2 and 4 give 2 and then 2·0.5 + 4/2 =
            // 3. On the first pair m is 0, so values left from an earlier run are discarded.
            double m = nKT / (nKT += 1d);
            KTs = (KTs * m) + ((kt.A.Rechts - aDr0) / nKT);
            KTt = (KTt * m) + ((kt.A.Hoch - aDh0) / nKT);
            KTq = (KTq * m) + ((kt.N.Rechts - nDr0) / nKT);
            KTr = (KTr * m) + ((kt.N.Hoch - nDh0) / nKT);
        }

        AccuracyValue c1, c2, d, a1, a2;
        c1 = c2 = d = AccuracyValue.Null;
        foreach (KTIdentPunkteRestKlaffung kt in KTIdentPunkteRestKlaffungen)
        {
            a1 = kt.A.Rechts - aDr0 - KTs;
            a2 = kt.A.Hoch - aDh0 - KTt;
            AccuracyValue n1 = kt.N.Rechts - nDr0 - KTq;
            AccuracyValue n2 = kt.N.Hoch - nDh0 - KTr;
            // Least-squares sums over centroid-reduced coordinates; d is zero only when all source
            // points coincide. Source (0,0) and (10,0) mapped to (0,0) and (0,10) give c1 = -50/50
            // = -1 and c2 = 0, so the scale is 1.
            c1 += a2 * n1 - a1 * n2;
            c2 += a2 * n2 + a1 * n1;
            d += a2 * a2 + a1 * a1;
        }
        if (d == 0)
        {
            throw new RechnerException("Identischer Punkt doppelt.");
        }
        c1 /= d;
        c2 /= d;
        d = AccuracyValue.Sqrt(c1 * c1 + c2 * c2);
        // With three parameters the rotation is normalised to unit length, so only rotation and
        // shift are fitted.
        if (KTParameter == 3)
        {
            c1 /= d;
            c2 /= d;
            d = new(1.0, 0);
        }
        O = c1;
        A = c2;
        Massstab = d;
        AccuracyValue fi = AccuracyValue.RnachP(c2, c1).Item2;
        KTVerdrehung = CorrectWinkel(RadToGrad(fi));

        // Restklaffungen
        AccuracyValue n3, n4;   // Quadratsummen der Restklaffungen

        n3 = n4 = AccuracyValue.Null;
        foreach (KTIdentPunkteRestKlaffung kt in KTIdentPunkteRestKlaffungen)
        {
            a2 = kt.A.Hoch - aDh0 - KTt;
            a1 = kt.A.Rechts - aDr0 - KTs;
            AccuracyValue v1 = (KTq + c1 * a2 + c2 * a1) - kt.N.Rechts + nDr0;
            AccuracyValue v2 = (KTr + c2 * a2 - c1 * a1) - kt.N.Hoch + nDh0;
            n3 += v1 * v1;
            n4 += v2 * v2;
            kt.SetV(new(v1, v2));
        }
        // Redundancy is twice the pair count minus the parameter count: two pairs with four
        // parameters give 0 and a mean error of zero.
        double n = nKT * 2 - KTParameter;
        KTMiKooFehler = n == 0 ? AccuracyValue.Null : AccuracyValue.Sqrt((n3 + n4) / n);
        KTMiLaeFehler = KTMiKooFehler * Math.Sqrt(2);
    }

    /// <summary>
    /// Applies the fitted shift and rotation around the first pair. It needs KTBerechneParameter
    /// first, and that call needs a non-empty list.
    /// </summary>
    public Coordinate KTTransformiere(Coordinate cA)
    {
        AccuracyValue a1 = KTIdentPunkteRestKlaffungen[0].A.Rechts;
        AccuracyValue a2 = KTIdentPunkteRestKlaffungen[0].A.Hoch;
        AccuracyValue r1 = KTIdentPunkteRestKlaffungen[0].N.Rechts;
        AccuracyValue r2 = KTIdentPunkteRestKlaffungen[0].N.Hoch;
        AccuracyValue n1 = r1 + KTq - O * KTt - A * KTs + O * (cA.Hoch - a2) + A * (cA.Rechts - a1);
        AccuracyValue n2 = r2 + KTr - A * KTt + O * KTs + A * (cA.Hoch - a2) - O * (cA.Rechts - a1);
        return new(n1, n2);
    }

    #endregion Koordinatentransformation

    #region Polar ausgeben

    public AccuracyValue PORtg { get; private set; }

    public AccuracyValue POSStr { get; private set; }

    public AccuracyValue POZenit { get; private set; }

    public AccuracyValue POHorz { get; private set; }

    public AccuracyValue PORtw { get; private set; }

    /// <summary>
    /// The bearing is the measured direction plus the line bearing minus the orientation direction.
    /// Rechts takes the sine and Hoch the cosine, so with bearing 100 gon and horizontal 50 the
    /// point lies 50 along Rechts from A. This uses the cached _Richtungswinkel and Massstab, so
    /// both must be current.
    /// </summary>
    public Coordinate PONeupunkt(AccuracyValue rtg, AccuracyValue sstr, AccuracyValue zenit)
    {
        PORtg = rtg;
        POSStr = sstr;
        POZenit = zenit;
        POHorz = Horizontalstrecke(sstr, zenit);
        PORtw = CorrectWinkel(rtg + _Richtungswinkel - Anschlussrichtung);
        AccuracyValue angle = GradToRad(PORtw);
        AccuracyValue horz = Massstab * POHorz * M0(KoordA.Rechts);
        AccuracyValue rn = KoordA.Rechts + (horz * AccuracyValue.Sin(angle));
        AccuracyValue hn = KoordA.Hoch + (horz * AccuracyValue.Cos(angle));
        return new(rn, hn);
    }

    /// <summary>
    /// Inverse of PONeupunkt: removes Massstab and M0 and returns the instrument direction in PORtg
    /// and the bearing in PORtw, again from the cached _Richtungswinkel.
    /// </summary>
    public void PAPunkt(Coordinate p)
    {
        AccuracyValue dr = (p.Rechts - KoordA.Rechts) / Massstab;
        AccuracyValue dh = (p.Hoch - KoordA.Hoch) / Massstab;
        (AccuracyValue horz, AccuracyValue angle) = AccuracyValue.RnachP(dh, dr);
        angle = RadToGrad(angle);
        POHorz = horz / M0(KoordA.Rechts);
        PORtg = CorrectWinkel(angle - _Richtungswinkel + Anschlussrichtung);
        PORtw = CorrectWinkel(angle);
    }

    #endregion Polar ausgeben

    #region Bogenschnitt

    public AccuracyValue BSStreckeAN { get; private set; }
    public AccuracyValue BSStreckeEN { get; private set; }
    public Coordinate BSAbsOrd { get; private set; }

    /// <summary>
    /// san is measured from A and sen from E. The base length is the measured reading span times
    /// M0, not the coordinate distance. With base 10, san 6 and sen 8: foot 3.6 from A and offset
    /// 4.8, because 3.6² + 4.8² = 36. A negative h² means the arcs do not meet, and the list is
    /// returned empty.
    /// </summary>
    public List<Coordinate> BSSchnittpunkt(AccuracyValue san, AccuracyValue sen, bool links)
    {
        List<Coordinate> result = new();
        BSStreckeAN = san;
        BSStreckeEN = sen;
        san *= M0(KoordA.Rechts);
        sen *= M0(KoordA.Rechts);
        AccuracyValue sa, se, h, strecke = (EndMassGem - AnlMass) * M0(KoordA.Rechts);
        if (san < sen)
        {
            sa = (strecke * strecke + sen * sen - san * san) / (strecke * 2);
            se = strecke - sa;
            h = san * san - se * se;
        }
        else
        {
            se = (strecke * strecke + san * san - sen * sen) / (strecke * 2);
            sa = strecke - se;
            h = sen * sen - sa * sa;
        }
        if (h >= 0)
        {
            h = AccuracyValue.Sqrt(h);
            // Choosing the left side flips the sign of the offset.
            if (links)
            {
                h *= -1.0;
            }
            BSAbsOrd = new(h / M0(KoordA.Rechts), se / M0(KoordA.Rechts) + AnlMass);
            // Combines O and A the same way as KBNeupunkt, with se along the line and h across it.
            AccuracyValue r = KoordA.Rechts + (O * se + A * h);
            AccuracyValue hn = KoordA.Hoch + (A * se - O * h);
            result.Add(new(r, hn));
        }
        return result;
    }

    /// <summary>
    /// Intersects line AE with a circle of radius·M0 around cKM. A zero discriminant gives one
    /// point and a negative one gives none.
    /// </summary>
    public List<Coordinate> KGBerechneNeuPunkte(Coordinate cKM, AccuracyValue radius)
    {
        List<Coordinate> result = new();
        radius *= M0(KoordA.Rechts);
        AccuracyValue slope = DeltaHoch != 0 ? DeltaRechts / DeltaHoch : AccuracyValue.Null;
        AccuracyValue cRr = cKM.Rechts;
        AccuracyValue cRh = cKM.Hoch;
        AccuracyValue j = KoordA.Rechts - cRr - ((KoordA.Hoch - cRh) * slope);
        // A zero Hoch difference means a line of constant Hoch: centre (0,0), radius 5 and A.H = 3
        // give d = 16, so (4,3) and (-4,3).
        if (DeltaHoch == 0)
        {
            AccuracyValue d = (radius * radius) - ((cRh - KoordA.Hoch) * (cRh - KoordA.Hoch));
            if (d >= 0)
            {
                result.Add(new(cRr + AccuracyValue.Sqrt(d), KoordA.Hoch));
            }
            if (d > 0)
            {
                result.Add(new(cRr - AccuracyValue.Sqrt(d), KoordA.Hoch));
            }
        }
        else
        {
            // Here slope is the Rechts change per unit of Hoch. A line of constant Rechts 3 has
            // slope 0 and j = 3, so with radius 5 p = 16 and the points are (3,4) and (3,-4).
            AccuracyValue d = (slope * slope) + 1;
            AccuracyValue p = (radius * radius * d) - (j * j);
            if (p >= 0)
            {
                result.Add(new(cRr + ((j + (slope * AccuracyValue.Sqrt(p))) / d), cRh - ((j * slope) - AccuracyValue.Sqrt(p)) / d));
            }
            if (p > 0)
            {
                result.Add(new(cRr + ((j - (slope * AccuracyValue.Sqrt(p))) / d), cRh - ((j * slope) + AccuracyValue.Sqrt(p)) / d));
            }
        }
        return result;
    }

    #endregion Bogenschnitt

    #region Polygonzug ausgleichen

    public AccuracyValue PZWinkelabschlussfehler { get; private set; }

    public AccuracyValue PZZulWinkelabschlussfehler { get; private set; }

    public AccuracyValue PZLaengsfehler { get; private set; }

    public AccuracyValue PZZulLaengsfehler { get; private set; }

    public AccuracyValue PZQuerfehler { get; private set; }

    public AccuracyValue PZZulQuerfehler { get; private set; }

    /// <summary>
    /// The start bearing is the direction from the start point to cAF plus half a turn. It is kept
    /// twice: as the fixed reference PZx and as the running bearing PZy.
    /// </summary>
    public void PZBerechneParameter(Coordinate cA, Coordinate cAF)
    {
        KoordA = cA;
        KoordE = cAF;
        StrRtwAE();
        PZx = PZy = CorrectWinkel(_Richtungswinkel + RadToGrad(AccuracyValue.PI));
        PZr = PZs = PZu = PZk = AccuracyValue.Null;
        PZn = 0;
    }
    /// <summary>
    /// PZr sums the angles and PZs the unscaled distances; PZu/PZk sum the leg components and PZn
    /// counts the legs.
    /// </summary>
    private AccuracyValue PZr, PZs, PZx, PZy, PZu, PZk;
    private int PZn;

    /// <summary>
    /// Each leg turns the bearing by b minus half a turn: with PZy = 250 and b = 150 the new
    /// bearing is 200 gon, so the leg adds 0 to PZu and -s to PZk. Returns the point computed so
    /// far from the start point.
    /// </summary>
    public Coordinate PZBerechneNeuPunktKoordinate(AccuracyValue b, AccuracyValue s)
    {
        PZr += b;
        PZs += s;

        s *= M0(KoordA.Rechts);
        ++PZn;

        PZy += (b - RadToGrad(AccuracyValue.PI));
        PZy = CorrectWinkel(PZy);
        AccuracyValue angle = GradToRad(PZy);
        PZu += s * AccuracyValue.Sin(angle);
        PZk += s * AccuracyValue.Cos(angle);
        return new(KoordA.Rechts + PZu, KoordA.Hoch + PZk);
    }

    public void PZBerechnePolygonzug(Coordinate cEgem, Coordinate cE, Coordinate cEF, AccuracyValue b)
    {
        // Parameter in A

        PZr += b;
        // KoordA still holds the start point set in PZBerechneParameter, because the leg method
        // does not change it.
        Coordinate cA = KoordA;
        KoordA = cE;
        KoordE = cEF;
        StrRtwAE();

        // Probe D vom letzten Punkt
        AccuracyValue w = RadToGrad(AccuracyValue.PI);
        // PZn is incremented here to count the end station, and it stays incremented for the
        // limits below.
        PZWinkelabschlussfehler = CorrectWinkel(_Richtungswinkel + (w * ++PZn) - PZx - PZr);
        PZZulWinkelabschlussfehler = new(RechnerFunktionen.FW(PZs.Value, PZn), 0);
        AccuracyValue du = cE.Rechts - cA.Rechts - PZu;
        AccuracyValue dv = cE.Hoch - cA.Hoch - PZk;
        AccuracyValue uv2 = PZu * PZu + PZk * PZk;
        // Splits the closing vector into its component along and across the computed start-to-end
        // vector, divides by that vector's squared length and multiplies by the summed distance.
        PZLaengsfehler = (du * PZu + dv * PZk) / uv2 * PZs;
        PZQuerfehler = (du * PZk - dv * PZu) / uv2 * PZs;

        KoordA = cA;
        KoordE = cE;
        StrRtwAE();
        PZZulLaengsfehler = new(RechnerFunktionen.FL(_Strecke.Value), 0);
        PZZulQuerfehler = new(RechnerFunktionen.FQ(_Strecke.Value, PZn), 0);

        // A four-parameter transformation is built from two pairs: the start point to itself and
        // the computed end point to the given end point. The overload below distributes the
        // misclosure with it.
        KTInit();
        KTAddIdentPunkte(cA, cA);   // Startpunkt vom Polygonzug
        KTAddIdentPunkte(cEgem, cE); // letzter nachbarter Polygonzugpunkt
        KTBerechneParameter(4);
    }

    public Coordinate PZBerechneNeuPunktKoordinate(Coordinate c) => KTTransformiere(c);

    #endregion Polygonzug ausgleichen

    #region Freie Standpunktbestimmung

    public Coordinate FSStandpunkt { get; private set; }

    public void FSInit() => KTInit();

    /// <summary>
    /// PnachR returns the Hoch component first, as in GSBerechneSchnittpunkt, so the local point is
    /// built from the second value as Rechts and the first as Hoch.
    /// </summary>
    public void FSAddIdentPunkte(Coordinate cA, AccuracyValue rtg, AccuracyValue sstr, AccuracyValue zenit)
    {
        PORtg = rtg;
        POSStr = sstr;
        POZenit = zenit;
        POHorz = Horizontalstrecke(sstr, zenit);
        (AccuracyValue hsstr, AccuracyValue winkel) = AccuracyValue.PnachR(POHorz * M0(cA.Rechts), GradToRad(rtg));
        KTAddIdentPunkte(new(winkel, hsstr), cA);
    }

    public void FSBerechneParameter(int parameter)
    {
        KTBerechneParameter(parameter);
        // The station is the image of the default Coordinate under the fitted transformation.
        FSStandpunkt = KTTransformiere(default);
    }

    public Coordinate FSBerechneNeuPunktKoordinate(AccuracyValue rtg, AccuracyValue sstr, AccuracyValue zenit)
    {
        PORtg = rtg;
        POSStr = sstr;
        POZenit = zenit;
        POHorz = Horizontalstrecke(sstr, zenit);
        (AccuracyValue hsstr, AccuracyValue winkel) = AccuracyValue.PnachR(POHorz * M0(KoordA.Rechts), GradToRad(rtg));
        return KTTransformiere(new(winkel, hsstr));
    }

    /// <summary>
    /// Inverts KTTransformiere: with X and Y the offsets from the first source point, p1 = O·Y +
    /// A·X and p2 = A·Y - O·X, and dividing by l = A/O + O/A recovers X and Y. A zero O or A is
    /// replaced by 1e-90 to avoid dividing by zero.
    /// </summary>
    public void FSAbsteckPunkt(Coordinate ca)
    {
        Coordinate cAF = KTIdentPunkteRestKlaffungen[0].A;
        AccuracyValue a1 = cAF.Rechts;
        AccuracyValue a2 = cAF.Hoch;
        Coordinate cNP = KTIdentPunkteRestKlaffungen[0].N;
        AccuracyValue n1 = cNP.Rechts;
        AccuracyValue n2 = cNP.Hoch;
        AccuracyValue p1 = ca.Rechts - (n1 + KTq) + (O * KTt) + (A * KTs);
        AccuracyValue p2 = ca.Hoch - (n2 + KTr) + (A * KTt) - (O * KTs);
        AccuracyValue o = O == 0 ? new(1e-90, 0) : O;
        AccuracyValue a = A == 0 ? new(1e-90, 0) : A;
        AccuracyValue l = a / o + o / a;
        AccuracyValue s1 = a1 + ((p1 / o) - (p2 / a)) / l;
        AccuracyValue s2 = a2 + ((p1 / a) + (p2 / o)) / l;
        // Both SetAE calls replace A and E and zero AnlMass. PORtw is the bearing from the station
        // to ca; POHorz and PORtg are the distance and angle of the local point.
        SetAE(FSStandpunkt, ca);
        PORtw = Richtungswinkel;
        SetAE(default, new(s1, s2));
        POHorz = Strecke;
        PORtg = _Richtungswinkel;
    }

    #endregion Freie Standpunktbestimmung

    #region Rückwärtseinschnitt

    private struct RSAnschluss
    {
        public Coordinate CoordinateA;
        public AccuracyValue Rtg;
    }

    /// <summary>
    /// Three targets; index 1 is the reference that the other two directions are measured from.
    /// </summary>
    private readonly RSAnschluss[] RSAnschluesse = new RSAnschluss[3];

    public void RSAddIdentPunkte(int idx, Coordinate cA, AccuracyValue rtg)
    {
        RSAnschluesse[idx].CoordinateA = cA;
        RSAnschluesse[idx].Rtg = rtg;
    }

    public List<Coordinate> RSBerechneStandpunkt()
    {
        AccuracyValue sstr = new(1.0, 0);
        List<Coordinate> result = new();
        // Differences within 0.001 of zero are tested before wrapping, and either one returns an
        // empty list.
        AccuracyValue gradRtw31 = RSAnschluesse[2].Rtg - RSAnschluesse[1].Rtg;
        AccuracyValue gradRtw21 = RSAnschluesse[0].Rtg - RSAnschluesse[1].Rtg;

        if (gradRtw31.IsEqual(AccuracyValue.Null, 0.001) || gradRtw21.IsEqual(AccuracyValue.Null, 0.001))
        {
            return result;
        }
        gradRtw31 = CorrectWinkel(gradRtw31);
        gradRtw21 = CorrectWinkel(gradRtw21);
        // At a quarter and three quarter turns (100 and 300 in gon) the cotangent is zero.
        AccuracyValue viertel = RadToGrad(AccuracyValue.PId2);
        AccuracyValue dq = gradRtw31 == viertel || gradRtw31 == viertel * 3 ? AccuracyValue.Null : sstr / AccuracyValue.Tan(GradToRad(gradRtw31));
        AccuracyValue dq2 = gradRtw21 == viertel || gradRtw21 == viertel * 3 ? AccuracyValue.Null : sstr / AccuracyValue.Tan(GradToRad(gradRtw21));
        AccuracyValue ax = RSAnschluesse[2].CoordinateA.Hoch - RSAnschluesse[1].CoordinateA.Hoch - ((RSAnschluesse[2].CoordinateA.Rechts - RSAnschluesse[1].CoordinateA.Rechts) * dq);
        AccuracyValue ay = (RSAnschluesse[2].CoordinateA.Rechts - RSAnschluesse[1].CoordinateA.Rechts) + ((RSAnschluesse[2].CoordinateA.Hoch - RSAnschluesse[1].CoordinateA.Hoch) * dq);
        AccuracyValue bx = RSAnschluesse[0].CoordinateA.Rechts - RSAnschluesse[1].CoordinateA.Rechts + ((RSAnschluesse[0].CoordinateA.Hoch - RSAnschluesse[1].CoordinateA.Hoch) * dq2);
        AccuracyValue by = RSAnschluesse[0].CoordinateA.Hoch - RSAnschluesse[1].CoordinateA.Hoch - ((RSAnschluesse[0].CoordinateA.Rechts - RSAnschluesse[1].CoordinateA.Rechts) * dq2);
        // A near-zero denominator (0.001) gives no determinable station and returns an empty list.
        if ((by - ax).IsEqual(AccuracyValue.Null, 0.001))
        {
            return result;
        }
        // dq becomes a slope; the station's Rechts and Hoch follow from target 1.
        dq = (bx - ay) / (by - ax);
        dq2 = RSAnschluesse[1].CoordinateA.Rechts + ((ay - (ax * dq)) / ((dq * dq) + 1));
        AccuracyValue dq3 = RSAnschluesse[1].CoordinateA.Hoch - ((dq2 - RSAnschluesse[1].CoordinateA.Rechts) * dq);
        result.Add(new(dq2, dq3));
        return result;
    }
    #endregion Rückwärtseinschnitt

    #region Vorwärtseinschnitt

    private struct VSAnschluss
    {
        public Coordinate CoordinateA;
        public Coordinate CoordinateE;
        public AccuracyValue Rtg;
        public AccuracyValue Rtw;
    }

    private readonly VSAnschluss[] VSAnschluesse = new VSAnschluss[2];

    public AccuracyValue VSRtg1 { get; private set; }

    public AccuracyValue VSRtg2 { get; private set; }

    /// <summary>
    /// Stores a station, its orientation target, the measured direction and the computed bearing;
    /// it also leaves both points as KoordA/KoordE.
    /// </summary>
    public void VSAddIdentPunkte(int idx, Coordinate cA, Coordinate cE, AccuracyValue rtg)
    {
        VSAnschluesse[idx].CoordinateA = KoordA = cA;
        VSAnschluesse[idx].CoordinateE = KoordE = cE;
        VSAnschluesse[idx].Rtg = rtg;
        StrRtwAE();
        VSAnschluesse[idx].Rtw = _Richtungswinkel;
    }

    public void VSBerechneParameter()
    {
        KoordA = VSAnschluesse[0].CoordinateA;
        KoordE = VSAnschluesse[1].CoordinateA;
        StrRtwAE();
        // Orientation corrections: computed bearing minus measured direction at each station.
        VSl = VSAnschluesse[0].Rtw - VSAnschluesse[0].Rtg;
        VSm = VSAnschluesse[1].Rtw - VSAnschluesse[1].Rtg;
    }

    private AccuracyValue VSm, VSl;

    /// <summary>
    /// Uses the _Strecke and _Richtungswinkel cached by VSBerechneParameter, so A and E must not
    /// change in between. A ray-angle sine within 0.001 of zero gives an empty list.
    /// </summary>
    public List<Coordinate> VSBerechneNeuPunktKoordinate(AccuracyValue rtg1, AccuracyValue rtg2)
    {
        List<Coordinate> result = new();
        VSRtg1 = rtg1;
        VSRtg2 = rtg2;
        AccuracyValue rtgR = rtg1 + VSl;
        AccuracyValue rtgL = rtg2 + VSm;
        AccuracyValue d = AccuracyValue.Sin(GradToRad(rtgR - rtgL));
        if (d.IsEqual(AccuracyValue.Null, 0.001))
        {
            return result;
        }
        // Sine rule for the distance from station 0: base 100 at bearing 100 gon, rtgR 50 and rtgL
        // 350 give d = 1 and t ≈ 70.71, so the point is (50,50).
        AccuracyValue t = _Strecke * M0(KoordA.Rechts) * AccuracyValue.Sin(GradToRad(_Richtungswinkel - rtgL)) / d;
        AccuracyValue n1 = KoordA.Rechts + (t * AccuracyValue.Sin(GradToRad(rtgR)));
        AccuracyValue n2 = KoordA.Hoch + (t * AccuracyValue.Cos(GradToRad(rtgR)));
        result.Add(new(n1, n2));
        return result;
    }
    #endregion Vorwärtseinschnitt
}
