namespace Oblatix.CyveTor.Shared.Intervals;

/// <summary>
/// From a start to an end.
/// </summary>
public sealed record Interval<T>(T Start, T End);

public static class Interval
{
    public static Interval<T> Create<T>(T start, T end) => new(start, end);
}
