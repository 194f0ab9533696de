using System.Linq;

namespace CaldeLor.Lib.TechMath;

/// <summary>
/// A two-dimensional coordinate.
/// </summary>
/// <param name="r">The eastern coordinate.</param>
/// <param name="h">The northern coordinate.</param>
public struct Coordinate(AccuracyValue r, AccuracyValue h)
{
    /// <summary>
    /// Get or set the value of the x axis direction or eastern coordinate.
    /// </summary>
    public AccuracyValue Rechts { get; set; } = r;
    /// <summary>
    /// Get or set the value of the y axis direction or northern coordinate.
    /// </summary>
    public AccuracyValue Hoch { get; set; } = h;

    /// <summary>
    /// Gets a string representation of the current object.
    /// </summary>
    public override string ToString()
    {
        // Uses the unformatted AccuracyValue.ToString, so the output depends on the current
        // culture.
        return $"{Rechts} {Hoch}";
    }
    /// <summary>
    /// Returns a <see cref="string"/> with fixed <paramref name="precision"/> separatef by a space.
    /// </summary>
    public string ToString(int precision, int wide)
    {
        // Each axis is padded to wide on its own, so the columns line up when wide is fixed.
        return Rechts.ToString(precision, wide) + ' ' + Hoch.ToString(precision, wide);
    }

    /// <summary>
    /// Examines whether both axes differ from <paramref name="c"/> by less than <paramref name="diff"/>.
    /// </summary>
    public bool IsEqual(Coordinate c, double diff)
    {
        // The check is short-circuited; Hoch is compared only if Rechts is already within diff.
        if (Rechts.IsEqual(c.Rechts, diff))
        {
            return Hoch.IsEqual(c.Hoch, diff);
        }
        return false;
    }
    #region coordinate operators
    /// <summary>
    /// Addition of two <see cref="Coordinate"/>s
    /// </summary>
    /// <param name="c1">The first input <see cref="Coordinate"/>.</param>
    /// <param name="c2">The second input <see cref="Coordinate"/>.</param>
    public static Coordinate operator +(Coordinate c1, Coordinate c2)
    {
        return new Coordinate(c1.Rechts + c2.Rechts, c1.Hoch + c2.Hoch);
    }
    /// <summary>
    /// Subtraktion of two <see cref="Coordinate"/>s
    /// </summary>
    /// <param name="c1">The first input <see cref="Coordinate"/>.</param>
    /// <param name="c2">The second input <see cref="Coordinate"/>.</param>
    public static Coordinate operator -(Coordinate c1, Coordinate c2)
    {
        return new Coordinate(c1.Rechts - c2.Rechts, c1.Hoch - c2.Hoch);
    }
    /// <summary>
    /// Scale a <see cref="Coordinate"/> with a <see cref="AccuracyValue"/>.
    /// </summary>
    /// <param name="c">A <see cref="Coordinate"/> as input.</param>
    /// <param name="av">The scale <see cref="AccuracyValue"/>.</param>
    public static Coordinate operator *(Coordinate c, AccuracyValue av)
    {
        // The accuracy of the result is 0, because the AccuracyValue operators drop it.
        return new Coordinate(c.Rechts * av, c.Hoch * av);
    }
    /// <summary>
    /// Scale a <see cref="Coordinate"/> with a <see cref="AccuracyValue"/>.
    /// </summary>
    /// <param name="c">A <see cref="Coordinate"/> as input.</param>
    /// <param name="av">The scale <see cref="AccuracyValue"/>.</param>
    public static Coordinate operator /(Coordinate c, AccuracyValue av)
    {
        // A zero divisor yields Infinity or NaN coordinates without throwing.
        return new Coordinate(c.Rechts / av, c.Hoch / av);
    }
    /// <summary>
    /// Rounds both axes of <paramref name="c"/> to <paramref name="digits"/> decimal places.
    /// </summary>
    public static Coordinate Round(Coordinate c, int digits)
    {
        // This also rounds the accuracy of each axis, through AccuracyValue.Round(AccuracyValue,
        // int).
        return new Coordinate(AccuracyValue.Round(c.Rechts, digits), AccuracyValue.Round(c.Hoch, digits));
    }
    #endregion coordinate operators
}
