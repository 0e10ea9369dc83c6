/*
 * Stores tag combination lists in the document database under ids of the form "tenant user id/list
 * id". Reads scan the whole collection for the matching id. Saves and deletes address the id
 * directly. Deleting a tenant's lists removes every id beginning with the current tenant's user id
 * and a slash.
 */
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;

/// <summary>
/// The tag combination lists, one document each, its id "tenant user id/list id" (0 without a
/// tenant).
/// </summary>
public class TagCombinationListDatabase(DocumentDatabase documentDatabase, ITenantAccessor tenantAccessor) : IDocumentDatabase
{
    private const string Collection = "TagCombinationLists";

    public async Task<StoredTagCombinations?> GetAsync(int? tenantUserId, string listId, CancellationToken cancellationToken)
    {
        var id = GetId(tenantUserId, listId);
        // Reads every document in the collection and returns the first whose id matches, so the
        // cost grows with the number of stored lists. Null means no list was found.
        await foreach (var document in documentDatabase.GetAsync<StoredTagCombinations>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            if (document.Metadata.Id == id)
                return document.Content;
        return null;
    }

    public Task SaveAsync(int? tenantUserId, string listId, StoredTagCombinations list, CancellationToken cancellationToken)
        => documentDatabase.SaveAsync(Collection, GetId(tenantUserId, listId), list, cancellationToken);

    public Task DeleteAsync(int? tenantUserId, string listId, CancellationToken cancellationToken)
        => documentDatabase.DeleteAsync(Collection, GetId(tenantUserId, listId), cancellationToken);

    public async Task DeleteAllForTenantAsync(CancellationToken cancellationToken)
    {
        // The trailing slash keeps user 1 from matching user 12's lists: the prefix "1/" does not
        // match "12/x".
        var prefix = tenantAccessor.Tenant.UserId + "/";
        var ids = new List<string>();
        await foreach (var metadata in documentDatabase.GetMetadataAsync(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            if (metadata.Id.StartsWith(prefix, StringComparison.Ordinal))
                ids.Add(metadata.Id);
        // Ids are collected first and deleted afterwards, so the collection is not changed while
        // it is being enumerated.
        foreach (var id in ids)
            await documentDatabase.DeleteAsync(Collection, id, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// A null tenant user id maps to 0: GetId(null, "a") is "0/a", and GetId(5, "a") is "5/a".
    /// </summary>
    private static string GetId(int? tenantUserId, string listId) => $"{tenantUserId ?? 0}/{listId}";
}
