using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

/// <summary>
/// One timeline's active (for tags: all) activity times in a range, with the first and last
/// activity times of the whole timeline.
/// </summary>
public sealed record ActivityTimeTimeline(
    int OwnerId,
    string? EnvironmentId,
    string SchemaName,
    Interval<DateTimeSeconds>[] Times,
    DateTimeSeconds? FirstActivityStartTime,
    DateTimeSeconds? LastActivityEndTime);
