/*
 * Merges interval lists. JoinTimes pools the lists of several timelines and merges each one with
 * Union, and it takes the earliest first date and the latest last date.
 */
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

public static class WorkTimelineTimesExtensions
{
    /// <summary>
    /// The times of several timelines as one.
    /// </summary>
    public static WorkTimelineTimes JoinTimes(this WorkTimelineTimes[] times) => new(
        times.SelectMany(a => a.ActiveTimes).Union(),
        times.SelectMany(a => a.TaggedTimes).Union(),
        times.SelectMany(a => a.ComputerUsageActiveTimes).Union(),
        times.Min(a => a.FirstActivityStartDate),
        times.Max(a => a.LastActivityEndDate));

    /// <summary>
    /// The intervals ordered, overlapping ones merged.
    /// </summary>
    public static Interval<DateTimeSeconds>[] Union(this IEnumerable<Interval<DateTimeSeconds>> intervals)
    {
        var result = new List<Interval<DateTimeSeconds>>();
        // Sorting by start allows a single pass: each interval only needs comparing with the last
        // result.
        foreach (var interval in intervals.OrderBy(a => a.Start))
        {
            // An interval that starts at or before the last one's end joins it, and the end grows
            // only if the new end is later. For example, [1,3], [2,5], [5,6] and [7,8] become
            // [1,6] and [7,8].
            if (result.Count > 0 && interval.Start <= result[^1].End)
                result[^1] = result[^1] with { End = interval.End > result[^1].End ? interval.End : result[^1].End };
            else
                result.Add(interval);
        }
        return result.ToArray();
    }
}
