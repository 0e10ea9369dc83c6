using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

namespace Oblatix.CyveTor.Shared.Timelines;

public interface ITimelineService
{
    Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken);

    Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken = default);

    /// <summary>
    /// Saves a new timeline or the timeline's properties.
    /// </summary>
    Task SaveTimelineAsync(Timeline timeline, CancellationToken cancellationToken);

    Task<ChangeLog> GetChangeLogAsync(string timelineKey, CancellationToken cancellationToken);

    /// <summary>
    /// Saves the timeline's change log, with the activity summary of the timeline it leaves;
    /// callers hold the timeline's lock. Returns the timeline at the log's last sequence.
    /// </summary>
    Task<Timeline> SaveChangeLogAsync(Timeline timeline, ChangeLog changeLog, CancellationToken cancellationToken);

    /// <summary>
    /// Deletes the timeline with its data; the reason goes to the log.
    /// </summary>
    Task DeleteTimelineAsync(string timelineKey, string reason, CancellationToken cancellationToken = default);
}
