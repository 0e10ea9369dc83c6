using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.AutoTags.AutoTagFactory.Helpers;

/// <summary>
/// Time intervals as auto tags join and cut them.
/// </summary>
public static class AutoTagIntervals
{
    /// <summary>
    /// The intervals in order, overlapping or touching ones joined.
    /// </summary>
    public static List<(DateTimeSeconds Start, DateTimeSeconds End)> Merge(IEnumerable<(DateTimeSeconds Start, DateTimeSeconds End)> intervals)
    {
        var merged = new List<(DateTimeSeconds Start, DateTimeSeconds End)>();
        foreach (var interval in intervals.OrderBy(a => a.Start))
        {
            if (merged.Count > 0 && interval.Start <= merged[^1].End)
                merged[^1] = (merged[^1].Start, interval.End > merged[^1].End ? interval.End : merged[^1].End);
            else
                merged.Add(interval);
        }
        return merged;
    }

    /// <summary>
    /// The parts of the intervals outside the others; the others are merged and in order.
    /// </summary>
    public static IEnumerable<(DateTimeSeconds Start, DateTimeSeconds End)> Subtract(
        IEnumerable<(DateTimeSeconds Start, DateTimeSeconds End)> intervals, IReadOnlyList<(DateTimeSeconds Start, DateTimeSeconds End)> others)
    {
        foreach (var (start, end) in intervals)
        {
            var from = start;
            foreach (var other in others)
            {
                if (other.End <= from || other.Start >= end)
                    continue;
                if (other.Start > from)
                    yield return (from, other.Start);
                from = other.End;
            }
            if (from < end)
                yield return (from, end);
        }
    }
}
