/*
 * Keeps role membership as one int array document per resource and role. Every read goes through
 * GetAllAsync, which loads the whole collection and rebuilds the keys from document ids. Every
 * write replaces one key's whole array.
 */
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.Security.ServerRoles;

/// <summary>
/// The members of each role on each resource: one document of user ids per resource and role,
/// its id "Type/Id/RoleId".
/// </summary>
public class ServerRoleDatabase(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    private const string Collection = "ServerRoleMembers";

    /// <summary>
    /// Loads all memberships to return one; a key with no document gives an empty array.
    /// </summary>
    public async Task<int[]> GetServerRoleMembersAsync(ResourceRoleKey key, CancellationToken cancellationToken)
        => (await GetAllAsync(cancellationToken).ConfigureAwait(false)).GetValueOrDefault(key, []);

    public async Task<Dictionary<ResourceRoleKey, int[]>> GetAllAsync(CancellationToken cancellationToken)
    {
        var members = new Dictionary<ResourceRoleKey, int[]>();
        await foreach (var document in documentDatabase.GetAsync<int[]>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
        {
            // The id is split on '/' into type, id and role id, the same format SaveAsync writes.
            var parts = document.Metadata.Id.Split('/');
            members[new ResourceRoleKey(new ResourceKey(parts[0], parts[1]), parts[2])] = document.Content;
        }
        return members;
    }

    public async Task AddMembersAsync(ResourceRoleKey key, CancellationToken cancellationToken, params int[] userIds)
    {
        var members = await GetServerRoleMembersAsync(key, cancellationToken).ConfigureAwait(false);
        // Union drops duplicates and keeps existing ids ahead of new ones, so [1, 2] plus 2 and 3
        // gives [1, 2, 3]. The array is saved even when nothing new was added.
        await SaveAsync(key, members.Union(userIds).ToArray(), cancellationToken).ConfigureAwait(false);
    }

    public async Task RemoveMembersAsync(ResourceRoleKey key, CancellationToken cancellationToken, params int[] userIds)
    {
        var members = await GetServerRoleMembersAsync(key, cancellationToken).ConfigureAwait(false);
        // Writes only when at least one id is a member, so removing non-members costs no write. A
        // role emptied this way stays as an empty array document.
        if (members.Intersect(userIds).Any())
            await SaveAsync(key, members.Except(userIds).ToArray(), cancellationToken).ConfigureAwait(false);
    }

    public async Task RemoveUserFromAllServerRolesAsync(int userId, CancellationToken cancellationToken)
    {
        // Reads everything once to find the keys that hold the user; each removal then reads again
        // before it writes.
        foreach (var key in (await GetAllAsync(cancellationToken).ConfigureAwait(false)).Where(a => a.Value.Contains(userId)).Select(a => a.Key))
            await RemoveMembersAsync(key, cancellationToken, userId).ConfigureAwait(false);
    }

    private Task SaveAsync(ResourceRoleKey key, int[] userIds, CancellationToken cancellationToken)
        => documentDatabase.SaveAsync(Collection, $"{key.ResourceKey.Type}/{key.ResourceKey.Id}/{key.ServerRoleId}", userIds, cancellationToken);
}
