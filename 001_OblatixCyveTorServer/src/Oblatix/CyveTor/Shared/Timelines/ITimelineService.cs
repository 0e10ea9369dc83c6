namespace Oblatix.CyveTor.Shared.Timelines;

public interface ITimelineService
{
    Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Deletes the timeline with its data; the reason goes to the log.
    /// </summary>
    Task DeleteTimelineAsync(string timelineKey, string reason, CancellationToken cancellationToken = default);
}
