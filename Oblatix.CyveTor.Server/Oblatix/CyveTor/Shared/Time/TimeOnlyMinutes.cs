namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// A time of day to the whole minute.
/// </summary>
public readonly record struct TimeOnlyMinutes(int Minutes) : IComparable<TimeOnlyMinutes>
{
    public static TimeOnlyMinutes FromTimeSpan(TimeSpan timeOfDay) => new((int)timeOfDay.TotalMinutes);

    public TimeSpan ToTimeSpan() => TimeSpan.FromMinutes(Minutes);

    public int CompareTo(TimeOnlyMinutes other) => Minutes.CompareTo(other.Minutes);

    public static explicit operator TimeOnlyMinutes(TimeOnlySeconds time) => new(time.Seconds / 60);
}
