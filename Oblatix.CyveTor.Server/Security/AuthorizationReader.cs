using System.Security;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// Turns role memberships into tokens and answers who may do what to whom. Every signed-in user
/// may use the pages and reports; roles held on the server add their operations server-wide, roles
/// held on a team add them over the team's members.
/// </summary>
public class AuthorizationReader(ServerRoleDatabase serverRoleDatabase, TeamDatabase teamDatabase)
{
    private static readonly IReadOnlySet<Operation> SignedInOperations = new HashSet<Operation> { Operation.UiAccess, Operation.UiReportsAccess };

    public async Task<AuthorizationToken> CreateAuthorizationTokenAsync(AuthorizationUser user, CancellationToken cancellationToken)
    {
        var memberships = (await serverRoleDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => a.Value.Contains(user.UserId))
            .Select(a => (a.Key.ResourceKey, Role: ServerRole.All.Single(role => role.ServerRoleId == a.Key.ServerRoleId)))
            .ToArray();
        if (memberships.Any(a => a.ResourceKey == ResourceKey.Server && a.Role == ServerRole.NoUiPermissions))
            return new AuthorizationToken(new HashSet<Operation>(), new Dictionary<int, IReadOnlySet<Operation>>());

        var serverOperations = memberships.Where(a => a.ResourceKey == ResourceKey.Server)
            .SelectMany(a => a.Role.Operations).Concat(SignedInOperations).ToHashSet();
        var teamOperations = memberships.Where(a => a.ResourceKey.Type == ResourceKey.TeamType)
            .GroupBy(a => int.Parse(a.ResourceKey.Id))
            .ToDictionary(a => a.Key, a => (IReadOnlySet<Operation>)a.SelectMany(b => b.Role.Operations).ToHashSet());
        return new AuthorizationToken(serverOperations, teamOperations);
    }

    /// <summary>
    /// Whether the operation is held on the whole server or over a team of the user; without a
    /// user, over any team.
    /// </summary>
    public async Task<bool> IsAuthorizedAsync(AuthorizationToken token, int? userId, Operation operation, CancellationToken cancellationToken = default)
    {
        if (token.IsAuthorized(operation)) return true;
        var teamIds = token.GetAuthorizedTeamIds(operation);
        if (userId is null || teamIds.Length == 0) return teamIds.Length > 0;
        var teams = await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        return teams.Any(a => teamIds.Contains(a.TeamId) && a.Members.Any(b => b.UserId == userId));
    }

    public Task AssertAuthorizedAsync(AuthorizationToken token, Operation operation, CancellationToken cancellationToken = default)
        => AssertAuthorizedAsync(token, null, operation, cancellationToken);

    public async Task AssertAuthorizedAsync(AuthorizationToken token, int? userId, Operation operation, CancellationToken cancellationToken = default)
    {
        if (!await IsAuthorizedAsync(token, userId, operation, cancellationToken).ConfigureAwait(false))
            throw new SecurityException($"Operation {operation} is not allowed.");
    }

    /// <summary>
    /// The users who hold the operation on the resource.
    /// </summary>
    public async Task<ServerUser[]> GetAuthorizedUsersAsync(ResourceKey resourceKey, Operation operation, IEnumerable<ServerUser> users, CancellationToken cancellationToken)
    {
        var authorizedUsers = new List<ServerUser>();
        foreach (var user in users)
        {
            var token = await CreateAuthorizationTokenAsync(AuthorizationUser.Create(user), cancellationToken).ConfigureAwait(false);
            if (resourceKey == ResourceKey.Server ? token.IsAuthorized(operation) : token.GetAuthorizedTeamIds(operation).Contains(int.Parse(resourceKey.Id)))
                authorizedUsers.Add(user);
        }
        return authorizedUsers.ToArray();
    }

    /// <summary>
    /// Those of the users the given user may do the operation to.
    /// </summary>
    public async Task<ServerUser[]> GetTargetUsersForOperationAsync(AuthorizationUser user, Operation operation, IEnumerable<ServerUser> users, CancellationToken cancellationToken)
    {
        var token = await CreateAuthorizationTokenAsync(user, cancellationToken).ConfigureAwait(false);
        if (token.IsAuthorized(operation)) return users.ToArray();
        var teamIds = token.GetAuthorizedTeamIds(operation);
        var memberIds = (await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => teamIds.Contains(a.TeamId)).SelectMany(a => a.Members).Select(a => a.UserId).ToHashSet();
        return users.Where(a => memberIds.Contains(a.UserId)).ToArray();
    }
}
