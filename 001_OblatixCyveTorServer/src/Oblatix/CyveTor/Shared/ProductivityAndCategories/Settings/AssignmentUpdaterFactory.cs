using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;

/// <summary>
/// Changes the assignments, one document each, as a batch written on commit.
/// </summary>
public class AssignmentUpdaterFactory(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    private const string Collection = "Assignments";

    public async Task<AssignmentUpdater> CreateAsync(CancellationToken cancellationToken)
    {
        var assignments = new List<Assignment>();
        await foreach (var document in documentDatabase.GetAsync<Assignment>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            assignments.Add(document.Content);
        return new AssignmentUpdater(assignments, async (removed, ct) =>
        {
            foreach (var assignment in removed)
                await documentDatabase.DeleteAsync(Collection, assignment.AssignmentId, ct).ConfigureAwait(false);
        });
    }
}

public sealed class AssignmentUpdater(List<Assignment> assignments, Func<IReadOnlyList<Assignment>, CancellationToken, Task> commit) : IDisposable
{
    private readonly List<Assignment> _removed = [];

    public void DeleteAll() => DeleteRange(_ => true);

    public void DeleteRange(Func<Assignment, bool> predicate)
    {
        _removed.AddRange(assignments.Where(predicate));
        assignments.RemoveAll(a => predicate(a));
    }

    public Task CommitAsync(CancellationToken cancellationToken) => commit(_removed, cancellationToken);

    public void Dispose()
    {
    }
}
