using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

/// <summary>
/// Ordered, non-overlapping work, tagged and active computer-usage times, and the dates of the
/// first and last work activity (MaxValue and MinValue without any).
/// </summary>
public sealed record WorkTimelineTimes(
    Interval<DateTimeSeconds>[] ActiveTimes,
    Interval<DateTimeSeconds>[] TaggedTimes,
    Interval<DateTimeSeconds>[] ComputerUsageActiveTimes,
    DateOnly FirstActivityStartDate,
    DateOnly LastActivityEndDate);
