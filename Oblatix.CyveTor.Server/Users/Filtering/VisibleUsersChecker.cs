/*
 * Works out which users the current user may see, optionally narrowed to a list of ids. With
 * multitenancy on, only the current user can be visible. Otherwise users are loaded from the
 * database. They are returned whole when the token authorizes viewing users. If not, they are
 * filtered down to the current user plus the other team members for whom viewing users is
 * authorized.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Teams;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users.Filtering;

public class VisibleUsersChecker
{
    private readonly IUserAccessor _userAccessor;
    private readonly IUserDatabase _userDatabase;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly TeamMembersChecker _teamMembersChecker;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    public VisibleUsersChecker(IAuthorizationTokenAccessor authorizationTokenAccessor, IUserAccessor userAccessor, IUserDatabase userDatabase, IMultitenancySettings multitenancySettings, TeamMembersChecker teamMembersChecker)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _userAccessor = userAccessor;
        _userDatabase = userDatabase;
        _multitenancySettings = multitenancySettings;
        _teamMembersChecker = teamMembersChecker;
    }

    public async Task<ServerUser[]> GetAllUsersVisibleToCurrentUserAsync(CancellationToken cancellationToken = default)
    {
        return await GetUsersVisibleToCurrentUserAsync(null, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ServerUser[]> GetUsersVisibleToCurrentUserAsync(int[]? userIdsToCheck, CancellationToken cancellationToken = default)
    {
        // Null passes this check, because null?.Length is null, not 0. An empty list returns none
        // without any lookup.
        if (userIdsToCheck?.Length == 0)
        {
            return [];
        }

        if (_multitenancySettings.Enabled)
        {
            // Other ids are ignored. For example, ids [5, 7] with current user 7 yield just the
            // current user, and [5] yields an empty array.
            return (userIdsToCheck == null || userIdsToCheck.Contains(_userAccessor.User.UserId)) ? [_userAccessor.User] : [];
        }

        // Fast route
        if (userIdsToCheck?.Length == 1 && userIdsToCheck[0] == _userAccessor.User.UserId)
        {
            return [_userAccessor.User];
        }

        // Null loads every user. Otherwise only the requested ids are loaded.
        var users = userIdsToCheck == null ? await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false) : await _userDatabase.GetUsersAsync(cancellationToken, userIdsToCheck).ConfigureAwait(false);

        if (_authorizationTokenAccessor.Token.IsAuthorized(Operation.ViewUsers))
        {
            return users;
        }

        var teamMembersCurrentUserIsAuthorized = await _teamMembersChecker.GetOtherTeamMembersCurrentUserIsAuthorizedAsync(Operation.ViewUsers, cancellationToken).ConfigureAwait(false);

        // The current user's id is always added, so they remain visible without team
        // authorization, provided the database returned them.
        var returnUserIds = teamMembersCurrentUserIsAuthorized.Select(a => a.UserId).Append(_userAccessor.User.UserId).ToHashSet();
        // Authorized team members who were not among the loaded users are not returned.
        return users.Where(a => returnUserIds.Contains(a.UserId)).ToArray();
    }
}
