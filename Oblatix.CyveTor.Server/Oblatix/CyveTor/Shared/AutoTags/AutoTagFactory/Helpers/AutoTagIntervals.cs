using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.AutoTags.AutoTagFactory.Helpers;

/// <summary>
/// Time intervals as auto tags cut them.
/// </summary>
public static class AutoTagIntervals
{
    /// <summary>
    /// The parts of the intervals outside the others; the others are merged and in order.
    /// </summary>
    public static IEnumerable<Interval<DateTimeSeconds>> Subtract(IEnumerable<Interval<DateTimeSeconds>> intervals, IReadOnlyList<Interval<DateTimeSeconds>> others)
    {
        foreach (var (start, end) in intervals)
        {
            var from = start;
            foreach (var other in others)
            {
                if (other.End <= from || other.Start >= end)
                    continue;
                if (other.Start > from)
                    yield return Interval.Create(from, other.Start);
                from = other.End;
            }
            if (from < end)
                yield return Interval.Create(from, end);
        }
    }
}
