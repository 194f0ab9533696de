using System;

namespace CaldeLor.Lib.TechMath;
/// <summary>
/// A numeric value with an accuracy.
/// </summary>
/// <param name="value">The value.</param>
/// <param name="accuracy">The accuracy of the value.</param>
public struct AccuracyValue(double value, float accuracy = 0.0F) : IEquatable<AccuracyValue>, IComparable<AccuracyValue>
{
    #region static fields
    /// <summary>
    /// Value = 3.141592653589793
    /// </summary>
    public static readonly AccuracyValue PI = new(System.Math.PI);
    /// <summary>
    /// Value = 2.0 * PI = 6.283185307179586
    /// </summary>
    public static readonly AccuracyValue PIm2 = new(2.0 * System.Math.PI);
    /// <summary>
    /// Value = 0.5 * PI = 1.5707963267948966
    /// </summary>
    public static readonly AccuracyValue PId2 = new(0.5 * System.Math.PI);
    /// <summary>
    /// Value = 63.66197723675813
    /// </summary>
    public static readonly AccuracyValue RhoGon = new(200.0 / System.Math.PI);
    /// <summary>
    /// Value = 57.29577951308232
    /// </summary>
    public static readonly AccuracyValue RhoDeg = new(180.0 / System.Math.PI);
    /// <summary>
    /// Value = 0.0
    /// </summary>
    public static readonly AccuracyValue Null = new(0.0);
    #endregion static fields

    #region fields
    /// <summary>The Value</summary>
    public double Value { get; set; } = value;
    /// <summary>The accuracy of the value.</summary>
    public float Accuracy { get; set; } = accuracy;
    #endregion fields

    #region construct and deconstruct
    /// <summary>
    /// To Set the Value directly.
    /// </summary>
    /// <param name="value">Set the value directly.</param>
    public AccuracyValue(string value) : this(ToDouble(value), 0.0F)
    {
    }

    /// <summary>
    /// Parses with the current culture, so "1,5" and "1.5" may read differently depending on the
    /// machine's settings.
    /// </summary>
    private static double ToDouble(string value)
    {
        try
        {
            // An empty or malformed string throws a FormatException here, and a value out of range
            // throws an OverflowException.
            return Convert.ToDouble(value);
        }
        catch (Exception ex)
        {
            // Every parse failure is rethrown as a MsgException that quotes the input text, so the
            // caller sees which string failed.
            throw new Base.MsgException(ex.Message + ": '" + value + "'");
        }
    }
    #endregion construct and deconstruct

    #region interface overrides
    /// <summary>
    /// Implements the <see cref="Value"/>.
    /// </summary>
    /// <returns><see cref="Value"/> as <see cref="string"/>.</returns>
    public override string ToString()
    {
        // Only the value is printed; the accuracy never appears in any ToString overload.
        return $"{Value}";
    }
    /// <summary>
    /// Implements the <see cref="Value"/>.
    /// </summary>
    /// <param name="formatValue">Specifier for Formatting the Value.</param>
    /// <returns><see cref="Value"/> as <see cref="string"/>.</returns>
    public string ToString(string formatValue, string formatAccuracy = "0.000")
    {
        // The formatAccuracy parameter is not used, so only the value is formatted.
        return Value.ToString(formatValue) ?? "";
    }
    /// <summary>
    /// Implements the <see cref="Value"/>&apos;s value. Used like Gon values.
    /// </summary>
    /// <param name="digits">Count of Digits after the decimal point..</param>
    /// <returns><see cref="Value"/> as <see cref="string"/>.</returns>
    public string ToString(int digits)
    {
        // Fixed-point format with exactly digits decimals, for example 12.3456 with digits 2 gives
        // "12.35" under the current culture.
        return Value.ToString("F" + digits);
    }
    /// <summary>
    /// Implements the <see cref="Value"/>&apos;s value. Used like Gon values.
    /// </summary>
    /// <param name="digits">Count of Digits after the decimal point.</param>
    /// <param name="wide">Total Length of <see cref="string"/> with padding on the left, if needed.</param>
    /// <returns><see cref="Value"/> as <see cref="string"/>.</returns>
    public string ToString(int digits, int wide)
    {
        // PadLeft never truncates, so a number longer than wide keeps its full length and the
        // column widens.
        return Value.ToString("F" + digits).PadLeft(wide);
    }
    /// <summary>
    /// Examines the <paramref name="diff"/> between the other <see cref="AccuracyValue"/> values.
    /// </summary>
    /// <param name="av">The <see cref="AccuracyValue"/> to test against.</param>
    /// <param name="diff">The minimal allowed difference.</param>
    /// <returns><see langword="true"/> if the <paramref name="diff"/> is undercut.</returns>
    public bool IsEqual(AccuracyValue av, double diff)
    {
        // The comparison is strict, so a difference exactly equal to diff counts as not equal, and
        // the accuracy is ignored.
        return Math.Abs(Value - av.Value) < diff;
    }
    #region operators
    #region operator plus, minus, times, divideby
    /// <summary>
    /// Examines the <paramref name="av1"/>&apos;s value plus <paramref name="av2"/>&apos;s value.
    /// </summary>
    /// <param name="av1">The first value.</param>
    /// <param name="av2">The second value.</param>
    /// <returns>A <see cref="AccuracyValue"/> with the sum of <paramref name="av1"/> and <paramref name="av2"/>.</returns>
    public static AccuracyValue operator +(AccuracyValue av1, AccuracyValue av2)
    {
        // Every arithmetic result starts with accuracy 0, so accuracy is never propagated through
        // calculations.
        return new AccuracyValue(av1.Value + av2.Value);
    }
    /// <summary>
    /// Examines the <paramref name="av1"/>&apos;s value minus <paramref name="av2"/>&apos;s value.
    /// </summary>
    /// <param name="av1">The first value.</param>
    /// <param name="av2">The second value.</param>
    /// <returns>A <see cref="AccuracyValue"/> with the difference of <paramref name="av1"/> and <paramref name="av2"/>.</returns>
    public static AccuracyValue operator -(AccuracyValue av1, AccuracyValue av2)
    {
        return new AccuracyValue(av1.Value - av2.Value);
    }
    /// <summary>
    /// Examines the <paramref name="av1"/>&apos;s value times <paramref name="av2"/>&apos;s value.
    /// </summary>
    /// <param name="av1">The first value.</param>
    /// <param name="av2">The second value.</param>
    /// <returns>A <see cref="AccuracyValue"/> with the product of <paramref name="av1"/> and <paramref name="av2"/>.</returns>
    public static AccuracyValue operator *(AccuracyValue av1, AccuracyValue av2)
    {
        return new AccuracyValue(av1.Value * av2.Value);
    }
    /// <summary>
    /// Examines the <paramref name="av1"/>&apos;s value divided by <paramref name="av2"/>&apos;s value.
    /// </summary>
    /// <param name="av1">The first value.</param>
    /// <param name="av2">The second value.</param>
    /// <returns>A <see cref="AccuracyValue"/> with the quotient of <paramref name="av1"/> divided by <paramref name="av2"/>.</returns>
    public static AccuracyValue operator /(AccuracyValue av1, AccuracyValue av2)
    {
        // Division by zero is not checked and yields Infinity or NaN under IEEE rules.
        return new AccuracyValue(av1.Value / av2.Value);
    }
    #endregion operator plus, minus, times, divideby

    #region operator plus, minus, times, divideby double
    /// <summary>
    /// Examines the <paramref name="av"/>&apos;s value plus <paramref name="d"/>.
    /// </summary>
    /// <param name="av">The first value.</param>
    /// <param name="d">The second value.</param>
    /// <returns>A <see cref="AccuracyValue"/> with the sum of <paramref name="av"/> and <paramref name="d"/>.</returns>
    public static AccuracyValue operator +(AccuracyValue av, double d)
    {
        return new AccuracyValue(av.Value + d);
    }
    /// <summary>
    /// Examines the <paramref name="av"/>&apos;s value minus <paramref name="d"/>.
    /// </summary>
    /// <param name="av">The first value.</param>
    /// <param name="d">The second value.</param>
    /// <returns>A <see cref="AccuracyValue"/> with the difference of <paramref name="av"/> and <paramref name="d"/>.</returns>
    public static AccuracyValue operator -(AccuracyValue av, double d)
    {
        return new AccuracyValue(av.Value - d);
    }
    /// <summary>
    /// Examines the <paramref name="av"/>&apos;s value times <paramref name="d"/>.
    /// </summary>
    /// <param name="av">The first value.</param>
    /// <param name="d">The second value.</param>
    /// <returns>A <see cref="AccuracyValue"/> with the product of <paramref name="av"/> and <paramref name="d"/>.</returns>
    public static AccuracyValue operator *(AccuracyValue av, double d)
    {
        return new AccuracyValue(av.Value * d);
    }
    /// <summary>
    /// Examines the <paramref name="av"/>&apos;s value divided by <paramref name="d"/>.
    /// </summary>
    /// <param name="av">The first value.</param>
    /// <param name="d">The second value.</param>
    /// <returns>A <see cref="AccuracyValue"/> with the quotient of <paramref name="av"/> divided by <paramref name="d"/>.</returns>
    public static AccuracyValue operator /(AccuracyValue av, double d)
    {
        return new AccuracyValue(av.Value / d);
    }
    #endregion operator plus, minus, times, divideby double
    #region operator eq neq
    /// <summary>
    /// Determines whether the two values are equal.
    /// </summary>
    /// <param name="av">The <see cref="AccuracyValue"/> to test against.</param>
    /// <param name="d">The <see cref="double"/> to test against.</param>
    /// <returns><see langword="true"/> if the two values are equal;otherwise, <see langword="false"/>.</returns>
    public static bool operator ==(AccuracyValue av, double d)
    {
        // Exact floating-point equality; use IsEqual with a tolerance for computed values.
        return av.Value == d;
    }
    /// <summary>
    /// Determines whether the two values are not equal.
    /// </summary>
    /// <param name="av">The <see cref="AccuracyValue"/> to test against.</param>
    /// <param name="d">The <see cref="double"/> to test against.</param>
    /// <returns><see langword="true"/> if the two values are not equal;otherwise, <see langword="false"/>.</returns>
    public static bool operator !=(AccuracyValue av, double d)
    {
        return !(av.Value == d);
    }
    /// <summary>
    /// Determines whether the two values are equal.
    /// </summary>
    /// <param name="av1">The first <see cref="AccuracyValue"/> to compare.</param>
    /// <param name="av2">The second <see cref="AccuracyValue"/> to compare.</param>
    /// <returns><see langword="true"/> if the two values are equal;otherwise, <see langword="false"/>.</returns>
    public static bool operator ==(AccuracyValue av1, AccuracyValue av2)
    {
        // Equality looks only at Value, so two values with different accuracies are equal.
        return av1.Value == av2.Value;
    }
    /// <summary>
    /// Determines whether the two values are not equal.
    /// </summary>
    /// <param name="av1">The first <see cref="AccuracyValue"/> to compare.</param>
    /// <param name="av2">The second <see cref="AccuracyValue"/> to compare.</param>
    /// <returns><see langword="true"/> if the two values are not equal;otherwise, <see langword="false"/>.</returns>
    public static bool operator !=(AccuracyValue av1, AccuracyValue av2)
    {
        return !(av1.Value == av2.Value);
    }
    #endregion operator eq neq
    #region compare to object, int, compare to AccuracyValue, int
    /// <summary>
    /// Examines whether <paramref name="obj"/> is an <see cref="AccuracyValue"/> with the same value as this <see cref="AccuracyValue"/>.
    /// </summary>
    /// <param name="obj">The value you wish to compare.</param>
    /// <returns><see langword="true"/> if the values are equal.</returns>
    public override bool Equals(object? obj)
    {
        if (obj is not AccuracyValue av)
            return false;
        // Like Equals(AccuracyValue), so NaN is equal to itself here, unlike through ==.
        return Equals(av);
    }
    /// <summary>
    /// Returns this <see cref="AccuracyValue"/>&apos;s hashcode.
    /// </summary>
    /// <returns>A 32-bit signed integer hash code.</returns>
    public override int GetHashCode()
    {
        // The hash uses only Value, which matches equality that also ignores Accuracy.
        return Value.GetHashCode();
    }
    /// <summary>
    /// Examines the <paramref name="other"/>&apos;s value is indentical with this <see cref="AccuracyValue"/>.
    /// </summary>
    /// <param name="other">The value you wish to compare.</param>
    /// <returns><see langword="true"/> if the values are equal.</returns>
    public bool Equals(AccuracyValue other)
    {
        // double.Equals treats NaN as equal to NaN, unlike the == operator above.
        return Value.Equals(other.Value);
    }
    #endregion

    #region compare operators
    /// <summary>
    /// Compare for sorting of the objects.
    /// </summary>
    /// <param name="other">The value you wish to compare.</param>
    /// <returns>A value that indicates the relative order of the objects being compared.</returns>
    public int CompareTo(AccuracyValue other)
    {
        // double.CompareTo sorts NaN before every other value.
        return Value.CompareTo(other.Value);
    }
    /// <summary>
    /// Compare if the <paramref name="av1"/>value is less than <paramref name="av2"/>.
    /// </summary>
    /// <param name="av1">A <see cref="AccuracyValue"/>.</param>
    /// <param name="av2">A <see cref="AccuracyValue"/>.</param>
    /// <returns><see langword="true"/> if the <paramref name="av1"/> value is less than <paramref name="av2"/>; <see langword="false"/> otherwise.</returns>
    public static bool operator <(AccuracyValue av1, AccuracyValue av2)
    {
        return av1.Value < av2.Value;
    }
    /// <summary>
    /// Compare if the <paramref name="av1"/>is larger than <paramref name="av2"/>.
    /// </summary>
    /// <param name="av1">A <see cref="AccuracyValue"/>.</param>
    /// <param name="av2">A <see cref="AccuracyValue"/>.</param>
    /// <returns><see langword="true"/> if the <paramref name="av1"/> value is larger than <paramref name="av2"/>; <see langword="false"/> otherwise.</returns>
    public static bool operator >(AccuracyValue av1, AccuracyValue av2)
    {
        return av1.Value > av2.Value;
    }
    /// <summary>
    /// Compare if the <paramref name="av1"/>value is less than or equal to <paramref name="av2"/>.
    /// </summary>
    /// <param name="av1">A <see cref="AccuracyValue"/>.</param>
    /// <param name="av2">A <see cref="AccuracyValue"/>.</param>
    /// <returns><see langword="true"/> if the <paramref name="av1"/> value is less than or equal to <paramref name="av2"/>; <see langword="false"/> otherwise.</returns>
    public static bool operator <=(AccuracyValue av1, AccuracyValue av2)
    {
        return av1.Value <= av2.Value;
    }
    /// <summary>
    /// Compare if the <paramref name="av1"/>is larger than or equal to <paramref name="av2"/>.
    /// </summary>
    /// <param name="av1">A <see cref="AccuracyValue"/>.</param>
    /// <param name="av2">A <see cref="AccuracyValue"/>.</param>
    /// <returns><see langword="true"/> if the <paramref name="av1"/> value is larger than or equal to <paramref name="av2"/>; <see langword="false"/> otherwise.</returns>
    public static bool operator >=(AccuracyValue av1, AccuracyValue av2)
    {
        return av1.Value >= av2.Value;
    }
    #endregion compare operators
    #region compare operators with double
    /// <summary>
    /// Compare if the <paramref name="av1"/>value is less than <paramref name="d"/>.
    /// </summary>
    /// <param name="av1">A <see cref="AccuracyValue"/>.</param>
    /// <param name="d">A <see cref="double"/>.</param>
    /// <returns><see langword="true"/> if the <paramref name="av1"/> value is less than <paramref name="d"/>; <see langword="false"/> otherwise.</returns>
    public static bool operator <(AccuracyValue av1, double d)
    {
        return av1.Value < d;
    }
    /// <summary>
    /// Compare if the <paramref name="av1"/>is larger than <paramref name="d"/>.
    /// </summary>
    /// <param name="av1">A <see cref="AccuracyValue"/>.</param>
    /// <param name="d">A <see cref="double"/>.</param>
    /// <returns><see langword="true"/> if the <paramref name="av1"/> value is larger than <paramref name="d"/>; <see langword="false"/> otherwise.</returns>
    public static bool operator >(AccuracyValue av1, double d)
    {
        return av1.Value > d;
    }
    /// <summary>
    /// Compare if the <paramref name="av1"/>value is less than or equal to <paramref name="d"/>.
    /// </summary>
    /// <param name="av1">A <see cref="AccuracyValue"/>.</param>
    /// <param name="d">A <see cref="double"/>.</param>
    /// <returns><see langword="true"/> if the <paramref name="av1"/> value is less than or equal to <paramref name="d"/>; <see langword="false"/> otherwise.</returns>
    public static bool operator <=(AccuracyValue av1, double d)
    {
        return av1.Value <= d;
    }
    /// <summary>
    /// Compare if the <paramref name="av1"/>is larger than or equal to <paramref name="d"/>.
    /// </summary>
    /// <param name="av1">A <see cref="AccuracyValue"/>.</param>
    /// <param name="d">A <see cref="double"/>.</param>
    /// <returns><see langword="true"/> if the <paramref name="av1"/> value is larger than or equal to <paramref name="d"/>; <see langword="false"/> otherwise.</returns>
    public static bool operator >=(AccuracyValue av1, double d)
    {
        return av1.Value >= d;
    }
    #endregion compare operators with double

    #region math abs root power sin cos rho pnach rnach
    /// <summary>
    /// Rounds the value and the accuracy of <paramref name="av"/> to <paramref name="digits"/> decimal places.
    /// </summary>
    public static AccuracyValue Round(AccuracyValue av, int digits)
    {
        // The accuracy is rounded with float precision, so the stored result can differ slightly
        // from the decimal shown.
        return new AccuracyValue(Math.Round(av.Value, digits), MathF.Round(av.Accuracy, digits));
    }
    /// <summary>
    /// Rundet den <see cref="double"/> und liefert ein <see cref="AccuracyValue"/> mit der entsprechenden Anzahl Kommastellen.
    /// </summary>
    public static AccuracyValue Round(double d, int digits)
    {
        // This overload always produces accuracy 0.
        return new AccuracyValue(Math.Round(d, digits));
    }
    /// <summary>
    /// Absolutbetrag
    /// </summary>
    public static AccuracyValue Abs(AccuracyValue av)
    {
        return new AccuracyValue(Math.Abs(av.Value));
    }
    /// <summary>
    /// Quadratwurzel
    /// </summary>
    public static AccuracyValue Sqrt(AccuracyValue av)
    {
        // A negative value yields NaN rather than an exception.
        return new AccuracyValue(Math.Sqrt(av.Value));
    }
    /// <summary>
    /// Potenziert <paramref name="av1"/> mit <paramref name="av2"/>.
    /// </summary>
    public static AccuracyValue Pow(AccuracyValue av1, AccuracyValue av2)
    {
        return new AccuracyValue(Math.Pow(av1.Value, av2.Value));
    }
    /// <summary>
    /// Sinus vom Winkel im Bogenmaß.
    /// </summary>
    public static AccuracyValue Sin(AccuracyValue av)
    {
        return new AccuracyValue(Math.Sin(av.Value));
    }
    /// <summary>
    /// Cosinus vom Winkel im Bogenmaß.
    /// </summary>
    public static AccuracyValue Cos(AccuracyValue av)
    {
        return new AccuracyValue(Math.Cos(av.Value));
    }
    /// <summary>
    /// Tangens vom Winkel im Bogenmaß.
    /// </summary>
    public static AccuracyValue Tan(AccuracyValue av)
    {
        return new AccuracyValue(Math.Tan(av.Value));
    }
    /// <summary>
    /// Arcus Sinus
    /// </summary>
    public static AccuracyValue Asin(AccuracyValue av)
    {
        // An input outside [-1, 1] yields NaN.
        return new AccuracyValue(Math.Asin(av.Value));
    }
    /// <summary>
    /// Arcus Cosinus
    /// </summary>
    public static AccuracyValue Acos(AccuracyValue av)
    {
        // An input outside [-1, 1] yields NaN.
        return new AccuracyValue(Math.Acos(av.Value));
    }
    /// <summary>
    /// Arcus Tangens
    /// </summary>
    public static AccuracyValue Atan(AccuracyValue av)
    {
        return new AccuracyValue(Math.Atan(av.Value));
    }
    /// <summary>
    /// Arcus Tangens2
    /// </summary>
    public static AccuracyValue Atan2(AccuracyValue y, AccuracyValue x)
    {
        // Note the order is (y, x); the result lies in (-PI, PI].
        return new AccuracyValue(Math.Atan2(y.Value, x.Value));
    }
    /// <summary>
    /// Pol => Cart
    /// </summary>
    /// <param name="s">Strecke</param>
    /// <param name="w">Winkel</param>
    /// <returns>Tuple(_x, _y)</returns>
    public static (AccuracyValue, AccuracyValue) PnachR(AccuracyValue s, AccuracyValue w)
    {
        // The angle is in radians and measured from the x axis (Rechts). For example s=2 with
        // w=PI/2 gives approximately (0, 2).
        return (s * Cos(w), s * Sin(w));
    }
    /// <summary>
    /// Cart => Pol
    /// </summary>
    /// <returns>Tuple(_s, _w)</returns>
    public static (AccuracyValue, AccuracyValue) RnachP(AccuracyValue x, AccuracyValue y)
    {
        // For example x=3, y=4 gives s=5 and w=0.9273 rad. The angle is in (-PI, PI], so convert
        // it before using it as a positive bearing.
        return (Sqrt((x * x) + (y * y)), Atan2(y, x));
    }
    /// <summary>
    /// Winkelkonversion des Winkels <paramref name="gon"/> von Gon nach Winkel im Bogenmaß.
    /// </summary>
    /// <param name="gon">Winkel im Gon.</param>
    /// <returns>Winkel im Bogenmaß</returns>
    public static AccuracyValue GonToRad(AccuracyValue gon)
    {
        // 400 gon spans a full circle, so for example 100 gon / 63.662 gives PI/2.
        return gon / RhoGon;
    }
    /// <summary>
    /// Winkelkonversion des Winkels <paramref name="rad"/> von im Bogenmaß nach Winkel im Gon.
    /// </summary>
    /// <param name="rad">Winkel im Bogenmaß</param>
    /// <returns>Winkel im Gon.</returns>
    public static AccuracyValue RadToGon(AccuracyValue rad)
    {
        return rad * RhoGon;
    }
    /// <summary>
    /// Winkelkonversion des Winkels <paramref name="deg"/> von Grad nach Winkel im Bogenmaß.
    /// </summary>
    /// <param name="deg">Winkel im Grad.</param>
    /// <returns>Winkel im Bogenmaß.</returns>
    public static AccuracyValue DegToRad(AccuracyValue deg)
    {
        // For example 180 deg / 57.2958 gives PI.
        return deg / RhoDeg;
    }
    /// <summary>
    /// Winkelkonversion des Winkels <paramref name="rad"/> von im Bogenmaß nach Winkel in Grad.
    /// </summary>
    /// <param name="rad">Winkel im Bogenmaß.</param>
    /// <returns>Winkel im Grad.</returns>
    public static AccuracyValue RadToDeg(AccuracyValue rad)
    {
        return rad * RhoDeg;
    }
    #endregion math abs root power sin cos rho pnach rnach
    #endregion operators
    #endregion interface overrides
}
