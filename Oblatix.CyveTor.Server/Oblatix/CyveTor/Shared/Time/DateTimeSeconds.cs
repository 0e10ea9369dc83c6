/*
 * Wraps a DateTime truncated to whole seconds, with its kind set to Unspecified, so values from
 * any source compare and serialize alike. It converts implicitly to and from DateTime, and
 * subtraction yields a TimeSpanSeconds.
 */
using System.Globalization;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// A point in time to the whole second, as the clock on the tracked device showed it.
/// </summary>
public readonly record struct DateTimeSeconds : IComparable<DateTimeSeconds>
{
    public static readonly DateTimeSeconds MinValue = new(DateTime.MinValue);
    public static readonly DateTimeSeconds MaxValue = new(DateTime.MaxValue);

    /// <summary>
    /// Newtonsoft uses this constructor, so deserialized values are truncated too: 10:15:30.900
    /// becomes 10:15:30. The kind is dropped without shifting the time.
    /// </summary>
    [JsonConstructor]
    public DateTimeSeconds(DateTime dateTime)
        => DateTime = new DateTime(dateTime.Ticks - dateTime.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Unspecified);

    public DateTime DateTime { get; }

    public int CompareTo(DateTimeSeconds other) => DateTime.CompareTo(other.DateTime);

    public string ToString(string format) => DateTime.ToString(format, CultureInfo.InvariantCulture);

    public static bool operator <(DateTimeSeconds a, DateTimeSeconds b) => a.DateTime < b.DateTime;

    public static bool operator >(DateTimeSeconds a, DateTimeSeconds b) => a.DateTime > b.DateTime;

    public static bool operator <=(DateTimeSeconds a, DateTimeSeconds b) => a.DateTime <= b.DateTime;

    public static bool operator >=(DateTimeSeconds a, DateTimeSeconds b) => a.DateTime >= b.DateTime;

    /// <summary>
    /// Being implicit, any DateTime assigned here quietly loses its fraction of a second.
    /// </summary>
    public static implicit operator DateTimeSeconds(DateTime dateTime) => new(dateTime);

    public static implicit operator DateTime(DateTimeSeconds dateTime) => dateTime.DateTime;

    /// <summary>
    /// Both sides are whole seconds, so the long cast of TotalSeconds gives the exact difference.
    /// </summary>
    public static TimeSpanSeconds operator -(DateTimeSeconds a, DateTimeSeconds b) => new((long)(a.DateTime - b.DateTime).TotalSeconds);
}
