using Oblatix.CyveTor.Shared.AutoTags.AutoTagFactory.Helpers;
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
        => AutoTagIntervals.Merge(intervals.Select(a => (a.Start, a.End))).Select(a => Interval.Create(a.Start, a.End)).ToArray();
}
