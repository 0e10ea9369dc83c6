/*
 * Stores timeline environments in the "TimelineEnvironments" collection, one document per
 * environment id. Reads load every document, and a single lookup filters them in memory.
 */
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Shared.Timelines;

/// <summary>
/// The timelines' environments, one document each by environment id.
/// </summary>
public class TimelineEnvironmentDatabase(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    private const string Collection = "TimelineEnvironments";

    public async Task<TimelineEnvironment[]> GetAllAsync(CancellationToken cancellationToken)
    {
        var environments = new List<TimelineEnvironment>();
        await foreach (var document in documentDatabase.GetAsync<TimelineEnvironment>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            environments.Add(document.Content);
        // Returned in the order the document database yields them, unsorted.
        return environments.ToArray();
    }

    public async Task<TimelineEnvironment?> GetAsync(string environmentId, CancellationToken cancellationToken)
        => (await GetAllAsync(cancellationToken).ConfigureAwait(false)).SingleOrDefault(a => a.Environment.EnvironmentId == environmentId);

    public Task SaveAsync(TimelineEnvironment environment, CancellationToken cancellationToken)
        => documentDatabase.SaveAsync(Collection, environment.Environment.EnvironmentId, environment, cancellationToken);
}
