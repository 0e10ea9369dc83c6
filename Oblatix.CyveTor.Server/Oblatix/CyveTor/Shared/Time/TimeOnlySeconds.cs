namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// A time of day to the whole second, 0 (midnight) to 86399.
/// </summary>
public readonly record struct TimeOnlySeconds(int Seconds) : IComparable<TimeOnlySeconds>
{
    public const int SecondsInDay = 24 * 60 * 60;

    public static TimeOnlySeconds FromDateTime(DateTimeSeconds dateTime) => new((int)dateTime.DateTime.TimeOfDay.TotalSeconds);

    public TimeSpanSeconds ToTimeSpanSeconds() => new(Seconds);

    public int CompareTo(TimeOnlySeconds other) => Seconds.CompareTo(other.Seconds);

    /// <summary>
    /// The time from b forward to a, across midnight when a is earlier in the day.
    /// </summary>
    public static TimeSpanSeconds operator -(TimeOnlySeconds a, TimeOnlySeconds b) => new(((a.Seconds - b.Seconds) % SecondsInDay + SecondsInDay) % SecondsInDay);

    public static bool operator <(TimeOnlySeconds a, TimeOnlySeconds b) => a.Seconds < b.Seconds;

    public static bool operator >(TimeOnlySeconds a, TimeOnlySeconds b) => a.Seconds > b.Seconds;
}
