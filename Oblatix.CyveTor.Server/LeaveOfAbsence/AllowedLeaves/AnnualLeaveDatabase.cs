/*
 * Reads and deletes stored annual leave allowances, kept as documents keyed by their numeric id in
 * one collection.
 */
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;

/// <summary>
/// The annual leave allowances, one document each by id.
/// </summary>
public class AnnualLeaveDatabase(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    private const string Collection = "AnnualLeaves";

    public async Task<AnnualLeave[]> GetAllAsync(CancellationToken cancellationToken)
    {
        var annualLeaves = new List<AnnualLeave>();
        // Every document is read and nothing is filtered here, so callers such as the annual leave
        // reader pick the users and years.
        await foreach (var document in documentDatabase.GetAsync<AnnualLeave>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            annualLeaves.Add(document.Content);
        return annualLeaves.OrderBy(a => a.Id).ToArray();
    }

    /// <summary>
    /// The document id is the allowance id as decimal text; for example, id 7 is "7".
    /// </summary>
    public Task DeleteAsync(int id, CancellationToken cancellationToken = default)
        => documentDatabase.DeleteAsync(Collection, id.ToString(), cancellationToken);
}
