/*
 * Persists timelines in the "Timelines" collection and each change log as a single "changes"
 * document in its own "TimelineChanges/<key>" collection. Saving a change log also stamps the
 * timeline's last sequence and update time. It then refreshes or deletes the activity summary kept
 * under the timeline's publish key, so reports see the span of its activities. Deleting removes
 * the change log, then the summary, then the timeline record. Lookups read all timelines and
 * filter in memory.
 */
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

namespace Oblatix.CyveTor.Shared.Timelines;

/// <summary>
/// The timelines, one document each by key, and each timeline's change log, one document in a
/// collection of its own.
/// </summary>
public class TimelineService(DocumentDatabase documentDatabase, IActivityReportDatabase activityReportDatabase, ILogger<TimelineService> logger) : ITimelineService, IDocumentDatabase
{
    private const string Collection = "Timelines";
    /// <summary>
    /// The one document id used in every change-log collection.
    /// </summary>
    private const string ChangeLogId = "changes";

    public async Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken)
    {
        var timelines = new List<Timeline>();
        await foreach (var document in documentDatabase.GetAsync<Timeline>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            timelines.Add(document.Content);
        return timelines.ToArray();
    }

    public async Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken = default)
        => (await GetTimelinesAsync(cancellationToken).ConfigureAwait(false)).SingleOrDefault(a => a.TimelineKey == timelineKey);

    public Task SaveTimelineAsync(Timeline timeline, CancellationToken cancellationToken)
        => documentDatabase.SaveAsync(Collection, timeline.TimelineKey, timeline, cancellationToken);

    public async Task<ChangeLog> GetChangeLogAsync(string timelineKey, CancellationToken cancellationToken)
    {
        // Returns on the first document found; an empty or missing collection gives an empty
        // change log, never null.
        await foreach (var document in documentDatabase.GetAsync<Change[]>(GetChangeLogCollection(timelineKey), DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            return new ChangeLog(document.Content);
        return new ChangeLog([]);
    }

    public async Task<Timeline> SaveChangeLogAsync(Timeline timeline, ChangeLog changeLog, CancellationToken cancellationToken)
    {
        // The change log is written before the timeline record that carries its LastSequence.
        await documentDatabase.SaveAsync(GetChangeLogCollection(timeline.TimelineKey), ChangeLogId, changeLog.Changes, cancellationToken).ConfigureAwait(false);
        // UpdatedUtcTime comes from the system clock.
        timeline = timeline with { LastSequence = changeLog.LastSequence, UpdatedUtcTime = DateTime.UtcNow };
        await SaveTimelineAsync(timeline, cancellationToken).ConfigureAwait(false);

        // Reads each activity's time interval from its values under
        // ActivityTimeInterval.FieldName.
        var intervals = changeLog.GetEntities(EntityTypes.Activity).Select(a => a.Values!.Get<ActivityTimeInterval>(ActivityTimeInterval.FieldName)!).ToArray();
        // With no activities the summary is removed; otherwise it spans the earliest start to the
        // latest end, so 09:00–10:00 and 13:00–14:30 give 09:00 and 14:30.
        if (intervals.Length == 0)
            await activityReportDatabase.DeleteTimelineActivitySummaryAsync(timeline.PublishKey, cancellationToken).ConfigureAwait(false);
        else
            await activityReportDatabase.SaveTimelineActivitySummaryAsync(new TimelineActivitySummary(timeline.PublishKey)
            {
                FirstActivityStartTime = intervals.Min(a => a.Start), LastActivityEndTime = intervals.Max(a => a.End)
            }, cancellationToken).ConfigureAwait(false);
        // Returns the updated record so callers hold the new LastSequence and update time.
        return timeline;
    }

    public async Task DeleteTimelineAsync(string timelineKey, string reason, CancellationToken cancellationToken = default)
    {
        // Loaded first because its publish key is needed for the summary, and the record itself is
        // deleted last.
        var timeline = await GetTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false);
        await documentDatabase.DeleteAsync(GetChangeLogCollection(timelineKey), ChangeLogId, cancellationToken).ConfigureAwait(false);
        // Without a timeline record the summary is skipped, but the change log and timeline
        // documents are still deleted.
        if (timeline != null)
            await activityReportDatabase.DeleteTimelineActivitySummaryAsync(timeline.PublishKey, cancellationToken).ConfigureAwait(false);
        await documentDatabase.DeleteAsync(Collection, timelineKey, cancellationToken).ConfigureAwait(false);
        logger.LogInformation("Timeline {TimelineKey} deleted: {Reason}", timelineKey, reason);
    }

    /// <summary>
    /// Key "abc" gives "TimelineChanges/abc".
    /// </summary>
    private static string GetChangeLogCollection(string timelineKey) => "TimelineChanges/" + timelineKey;
}
