namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// A duration in whole seconds.
/// </summary>
public readonly record struct TimeSpanSeconds(long Seconds) : IComparable<TimeSpanSeconds>
{
    public int CompareTo(TimeSpanSeconds other) => Seconds.CompareTo(other.Seconds);

    public static TimeSpanSeconds FromSeconds(long seconds) => new(seconds);
}
