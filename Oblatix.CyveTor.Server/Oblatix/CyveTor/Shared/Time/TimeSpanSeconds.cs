/*
 * A whole-second duration stored as a long. Arithmetic and comparisons work on the seconds, and
 * explicit casts give long, int or TimeSpan.
 */
namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// A duration in whole seconds.
/// </summary>
public readonly record struct TimeSpanSeconds(long Seconds) : IComparable<TimeSpanSeconds>
{
    public int CompareTo(TimeSpanSeconds other) => Seconds.CompareTo(other.Seconds);

    public static TimeSpanSeconds FromSeconds(long seconds) => new(seconds);

    public static readonly TimeSpanSeconds Zero = new(0);

    /// <summary>
    /// 5400 seconds gives 1.5 hours.
    /// </summary>
    public double TotalHours => Seconds / 3600.0;

    public TimeSpanSeconds Add(TimeSpanSeconds other) => this + other;

    public static TimeSpanSeconds operator +(TimeSpanSeconds a, TimeSpanSeconds b) => new(a.Seconds + b.Seconds);

    public static TimeSpanSeconds operator -(TimeSpanSeconds a, TimeSpanSeconds b) => new(a.Seconds - b.Seconds);

    public static bool operator <(TimeSpanSeconds a, TimeSpanSeconds b) => a.Seconds < b.Seconds;

    public static bool operator >(TimeSpanSeconds a, TimeSpanSeconds b) => a.Seconds > b.Seconds;

    public static bool operator <=(TimeSpanSeconds a, TimeSpanSeconds b) => a.Seconds <= b.Seconds;

    public static bool operator >=(TimeSpanSeconds a, TimeSpanSeconds b) => a.Seconds >= b.Seconds;

    public static explicit operator long(TimeSpanSeconds value) => value.Seconds;

    /// <summary>
    /// Values beyond the int range wrap in the default unchecked context.
    /// </summary>
    public static explicit operator int(TimeSpanSeconds value) => (int)value.Seconds;

    public static explicit operator TimeSpan(TimeSpanSeconds value) => TimeSpan.FromSeconds(value.Seconds);
}
