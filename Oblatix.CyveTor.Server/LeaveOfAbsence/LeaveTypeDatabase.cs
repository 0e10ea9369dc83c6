/*
 * Reads leave types, keeping with multitenancy only the documents whose id starts with the
 * tenant's user id and a slash. It always supplies the built-in annual leave type with id 1 when
 * none is stored. It also deletes a tenant's stored types.
 */
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

/// <summary>
/// The leave types, one document each, its id "tenant user id/leave type id"; with multitenancy a
/// tenant reads only its own. The annual leave type, id 1, is there even when not stored.
/// </summary>
public class LeaveTypeDatabase(DocumentDatabase documentDatabase, ITenantAccessor tenantAccessor, IMultitenancySettings multitenancySettings) : IDocumentDatabase
{
    private const string Collection = "LeaveTypes";
    private static readonly LeaveType AnnualLeaveType = new(1) { Name = "Annual leave" };

    public async Task<LeaveType[]> GetAllAsync(CancellationToken cancellationToken)
    {
        // An empty prefix matches every id, so without multitenancy all stored types are returned.
        var prefix = multitenancySettings.Enabled ? TenantPrefix : "";
        var leaveTypes = new List<LeaveType>();
        await foreach (var document in documentDatabase.GetAsync<LeaveType>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            if (document.Metadata.Id.StartsWith(prefix, StringComparison.Ordinal))
                leaveTypes.Add(document.Content);
        // A stored type with id 1 takes the place of the built-in default.
        if (leaveTypes.All(a => a.Id != AnnualLeaveType.Id))
            leaveTypes.Add(AnnualLeaveType);
        return leaveTypes.OrderBy(a => a.Id).ToArray();
    }

    public async Task<LeaveType> GetAnnualLeaveType(CancellationToken cancellationToken)
        => (await GetAllAsync(cancellationToken).ConfigureAwait(false)).Single(a => a.Id == AnnualLeaveType.Id);

    public async Task DeleteAllForTenantAsync(CancellationToken cancellationToken)
    {
        var ids = new List<string>();
        // Ids are gathered first and deleted afterwards, so no deletion happens while the
        // collection is being enumerated.
        await foreach (var metadata in documentDatabase.GetMetadataAsync(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            if (metadata.Id.StartsWith(TenantPrefix, StringComparison.Ordinal))
                ids.Add(metadata.Id);
        foreach (var id in ids)
            await documentDatabase.DeleteAsync(Collection, id, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The slash keeps tenant 4 from matching tenant 42's ids, because "4/" is not a prefix of
    /// "42/3".
    /// </summary>
    private string TenantPrefix => tenantAccessor.Tenant.UserId + "/";
}
