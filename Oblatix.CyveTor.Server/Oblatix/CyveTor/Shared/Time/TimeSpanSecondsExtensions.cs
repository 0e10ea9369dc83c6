/*
 * Sums durations picked from a sequence by adding their seconds as long values.
 */
namespace Oblatix.CyveTor.Shared.Time;

public static class TimeSpanSecondsExtensions
{
    /// <summary>
    /// An empty sequence gives zero, and the long Sum throws OverflowException on overflow.
    /// </summary>
    public static TimeSpanSeconds Sum<T>(this IEnumerable<T> source, Func<T, TimeSpanSeconds> selector)
        => new(source.Sum(a => selector(a).Seconds));

    /// <summary>
    /// Nulls count as zero.
    /// </summary>
    public static TimeSpanSeconds Sum<T>(this IEnumerable<T> source, Func<T, TimeSpanSeconds?> selector)
        => new(source.Sum(a => selector(a)?.Seconds ?? 0));
}
