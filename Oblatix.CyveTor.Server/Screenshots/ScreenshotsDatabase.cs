/*
 * Reads every screenshot document in the collection at once and returns them as an array.
 */
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.Screenshots;

/// <summary>
/// The screenshots kept, one document each.
/// </summary>
public class ScreenshotsDatabase(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    private const string Collection = "Screenshots";

    public async Task<ScreenshotDocument[]> GetAllAsync(CancellationToken cancellationToken)
    {
        var screenshots = new List<ScreenshotDocument>();
        // Only each document's content is kept; its metadata, such as the id, is dropped.
        await foreach (var document in documentDatabase.GetAsync<ScreenshotDocument>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            screenshots.Add(document.Content);
        return screenshots.ToArray();
    }
}
