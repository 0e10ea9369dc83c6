/*
 * Loads every stored assignment into a list and hands it to an AssignmentUpdater. The updater
 * edits that list in memory and records what it removes and adds. CommitAsync passes both records
 * to the factory's callback, which deletes the removed documents first and then saves the added
 * ones, one call per assignment.
 */
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;

/// <summary>
/// Changes the assignments, one document each, as a batch written on commit.
/// </summary>
public class AssignmentUpdaterFactory(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    private const string Collection = "Assignments";

    public async Task<List<Assignment>> GetAllAsync(CancellationToken cancellationToken)
    {
        var assignments = new List<Assignment>();
        await foreach (var document in documentDatabase.GetAsync<Assignment>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            assignments.Add(document.Content);
        return assignments;
    }

    public async Task<AssignmentUpdater> CreateAsync(CancellationToken cancellationToken)
    {
        var assignments = await GetAllAsync(cancellationToken).ConfigureAwait(false);
        return new AssignmentUpdater(assignments, async (removed, added, ct) =>
        {
            // Deletes run before saves, so an assignment removed and re-added under the same id
            // ends up stored.
            foreach (var assignment in removed)
                await documentDatabase.DeleteAsync(Collection, assignment.AssignmentId, ct).ConfigureAwait(false);
            foreach (var assignment in added)
                await documentDatabase.SaveAsync(Collection, assignment.AssignmentId, assignment, ct).ConfigureAwait(false);
        });
    }
}

public sealed class AssignmentUpdater(List<Assignment> assignments, Func<IReadOnlyList<Assignment>, IReadOnlyList<Assignment>, CancellationToken, Task> commit) : IDisposable
{
    private readonly List<Assignment> _removed = [];
    private readonly List<Assignment> _added = [];

    public IReadOnlyList<Assignment> Assignments => assignments;

    public void Add(Assignment assignment)
    {
        assignments.Add(assignment);
        _added.Add(assignment);
    }

    public void DeleteAll() => DeleteRange(_ => true);

    public void DeleteRange(Func<Assignment, bool> predicate)
    {
        _removed.AddRange(assignments.Where(predicate));
        // Matching entries leave the pending additions, so an assignment added and then deleted is
        // never saved; its delete still runs and just finds no row.
        _added.RemoveAll(a => predicate(a));
        assignments.RemoveAll(a => predicate(a));
    }

    /// <summary>
    /// The records are not cleared here, so a second commit repeats the same deletes and saves.
    /// </summary>
    public Task CommitAsync(CancellationToken cancellationToken) => commit(_removed, _added, cancellationToken);

    public void Dispose()
    {
    }
}
