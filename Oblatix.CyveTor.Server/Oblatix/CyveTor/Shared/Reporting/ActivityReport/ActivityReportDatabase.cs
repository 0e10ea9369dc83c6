/*
 * Keeps timeline activity summaries as documents whose id is the publish key, so saving under a
 * key replaces the earlier summary. Reading loads the whole collection and keeps only the
 * summaries whose key was asked for.
 */
using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// The timeline activity summaries, one document each by publish key.
/// </summary>
public class ActivityReportDatabase(DocumentDatabase documentDatabase, Lazy<ITimelineService> timelineService) : IActivityReportDatabase, IDocumentDatabase
{
    private const string Collection = "TimelineActivitySummaries";

    public EntityReportDatabase EntityReportDatabase { get; } = new(timelineService);

    public async IAsyncEnumerable<TimelineActivitySummary> GetTimelineActivitySummaries(string[] publishKeys, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // publishKeys.Contains is a linear search per document, so the cost grows with both the
        // collection size and the number of keys.
        await foreach (var document in documentDatabase.GetAsync<TimelineActivitySummary>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            if (publishKeys.Contains(document.Content.TimelinePublishKey))
                yield return document.Content;
    }

    public Task SaveTimelineActivitySummaryAsync(TimelineActivitySummary summary, CancellationToken cancellationToken)
        => documentDatabase.SaveAsync(Collection, summary.TimelinePublishKey, summary, cancellationToken);

    public Task DeleteTimelineActivitySummaryAsync(string publishKey, CancellationToken cancellationToken)
        => documentDatabase.DeleteAsync(Collection, publishKey, cancellationToken);
}
