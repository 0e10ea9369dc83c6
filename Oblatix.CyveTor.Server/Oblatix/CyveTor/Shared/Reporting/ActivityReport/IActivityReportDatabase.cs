namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// The reports read model of the timelines' activities.
/// </summary>
public interface IActivityReportDatabase
{
    /// <summary>
    /// The summaries of those of the given timelines that have activities.
    /// </summary>
    IAsyncEnumerable<TimelineActivitySummary> GetTimelineActivitySummaries(string[] publishKeys, CancellationToken cancellationToken);

    Task SaveTimelineActivitySummaryAsync(TimelineActivitySummary summary, CancellationToken cancellationToken);

    Task DeleteTimelineActivitySummaryAsync(string publishKey, CancellationToken cancellationToken);

    /// <summary>
    /// The timelines' groups and group lists.
    /// </summary>
    EntityReportDatabase EntityReportDatabase { get; }
}
