/*
 * Stores leaves as documents keyed by id. It attaches each document's timestamp on read and
 * assigns ids under a lock on save.
 */
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

/// <summary>
/// The leaves, one document each by leave id; a leave read carries its document's timestamp.
/// </summary>
public class LeaveDatabase(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    private const string Collection = "Leaves";
    /// <summary>
    /// Serialises saves on this instance so two new leaves cannot read the same highest id and both
    /// take it.
    /// </summary>
    private readonly AsyncLock _saveLock = new();

    /// <summary>
    /// Loads every leave and picks the one with the id; null when absent.
    /// </summary>
    public async Task<Leave?> GetAsync(int leaveId, CancellationToken cancellationToken)
        => (await GetAllAsync(cancellationToken).ConfigureAwait(false)).SingleOrDefault(a => a.Id == leaveId);

    public async Task<Leave[]> GetAllAsync(CancellationToken cancellationToken)
    {
        var leaves = new List<Leave>();
        await foreach (var document in documentDatabase.GetAsync<Leave>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            leaves.Add(document.Content with { Timestamp = document.Metadata.Timestamp });
        return leaves.OrderBy(a => a.Id).ToArray();
    }

    public async Task<Leave> SaveAsync(Leave leave, CancellationToken cancellationToken)
    {
        using var _ = await _saveLock.LockAsync(cancellationToken).ConfigureAwait(false);
        if (leave.Id == 0)
            leave = leave with { Id = (await GetAllAsync(cancellationToken).ConfigureAwait(false)).Select(a => a.Id).DefaultIfEmpty().Max() + 1 };
        var timestamp = await documentDatabase.SaveAsync(Collection, leave.Id.ToString(), leave, cancellationToken).ConfigureAwait(false);
        // The returned copy carries the timestamp of the save just done.
        return leave with { Timestamp = timestamp };
    }

    public Task DeleteAsync(int leaveId, CancellationToken cancellationToken)
        => documentDatabase.DeleteAsync(Collection, leaveId.ToString(), cancellationToken);
}
