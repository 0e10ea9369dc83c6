using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.Security.ServerRoles;

/// <summary>
/// The members of each role on each resource: one document of user ids per resource and role.
/// </summary>
public class ServerRoleDatabase(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    private const string Collection = "ServerRoleMembers";

    public async Task<int[]> GetServerRoleMembersAsync(ResourceRoleKey key, CancellationToken cancellationToken)
    {
        var id = $"{key.ResourceKey.Type}/{key.ResourceKey.Id}/{key.ServerRoleId}";
        await foreach (var document in documentDatabase.GetAsync<int[]>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            if (document.Metadata.Id == id)
                return document.Content;
        return [];
    }
}
