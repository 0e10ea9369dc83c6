namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

/// <summary>
/// How work timelines are grouped, and whose work settings a group takes.
/// </summary>
public sealed record WorkTimelineGrouping<TGroup>(Func<WorkTimeline, TGroup> GetGroup, Func<TGroup, int> GetUserId);
