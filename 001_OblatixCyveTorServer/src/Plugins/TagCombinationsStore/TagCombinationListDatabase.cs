using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;

/// <summary>
/// The tag combination lists, one document each, its id "tenant user id/list id".
/// </summary>
public class TagCombinationListDatabase(DocumentDatabase documentDatabase, ITenantAccessor tenantAccessor) : IDocumentDatabase
{
    private const string Collection = "TagCombinationLists";

    public async Task DeleteAllForTenantAsync(CancellationToken cancellationToken)
    {
        var prefix = tenantAccessor.Tenant.UserId + "/";
        var ids = new List<string>();
        await foreach (var metadata in documentDatabase.GetMetadataAsync(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            if (metadata.Id.StartsWith(prefix, StringComparison.Ordinal))
                ids.Add(metadata.Id);
        foreach (var id in ids)
            await documentDatabase.DeleteAsync(Collection, id, cancellationToken).ConfigureAwait(false);
    }
}
