using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Shared.Timelines;

/// <summary>
/// The timelines, one document each by key.
/// </summary>
public class TimelineService(DocumentDatabase documentDatabase, ILogger<TimelineService> logger) : ITimelineService, IDocumentDatabase
{
    private const string Collection = "Timelines";

    public async Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken)
    {
        var timelines = new List<Timeline>();
        await foreach (var document in documentDatabase.GetAsync<Timeline>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            timelines.Add(document.Content);
        return timelines.ToArray();
    }

    public async Task DeleteTimelineAsync(string timelineKey, string reason, CancellationToken cancellationToken = default)
    {
        await documentDatabase.DeleteAsync(Collection, timelineKey, cancellationToken).ConfigureAwait(false);
        logger.LogInformation("Timeline {TimelineKey} deleted: {Reason}", timelineKey, reason);
    }
}
