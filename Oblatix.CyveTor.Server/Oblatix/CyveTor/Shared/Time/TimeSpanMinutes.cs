namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// A duration in whole minutes, as the outside services' time entries count it.
/// </summary>
public readonly record struct TimeSpanMinutes(long Minutes)
{
    public static readonly TimeSpanMinutes Zero = new(0);

    /// <summary>
    /// Rounded to the nearest minute.
    /// </summary>
    public static explicit operator TimeSpanMinutes(TimeSpan timeSpan) => new((long)Math.Round(timeSpan.TotalMinutes));

    public static explicit operator TimeSpanSeconds(TimeSpanMinutes minutes) => new(minutes.Minutes * 60);

    public static bool operator >(TimeSpanMinutes left, TimeSpanMinutes right) => left.Minutes > right.Minutes;

    public static bool operator <(TimeSpanMinutes left, TimeSpanMinutes right) => left.Minutes < right.Minutes;

    public static explicit operator int(TimeSpanMinutes minutes) => (int)minutes.Minutes;

    public static bool operator ==(TimeSpanMinutes left, TimeSpanSeconds right) => left.Minutes * 60 == right.Seconds;

    public static bool operator !=(TimeSpanMinutes left, TimeSpanSeconds right) => !(left == right);
}
