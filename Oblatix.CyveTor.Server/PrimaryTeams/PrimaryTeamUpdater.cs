/*
 * Recomputes every user's primary team from current team memberships. UpdateAllAsync loads all
 * teams once, maps each user id to their team ids, and then handles users one at a time.
 * UpdateUserAsync keeps a primary team that is still a membership and otherwise picks the lowest
 * team id or null. It writes only if the stored value is unchanged since the bulk read.
 */
using System.Collections.Immutable;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.PrimaryTeams;

public class PrimaryTeamUpdater
{
    private readonly TeamDatabase _teamDatabase;
    private readonly IUserDatabase _userDatabase;
    private readonly UserService _userService;

    public PrimaryTeamUpdater(
        TeamDatabase teamDatabase,
        IUserDatabase userDatabase,
        UserService userService)
    {
        _teamDatabase = teamDatabase;
        _userDatabase = userDatabase;
        _userService = userService;
    }

    public async Task UpdateAllAsync(CancellationToken cancellationToken = default)
    {
        var teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        var teamIdsByUserId = teams
            .SelectMany(team => team.Members, (team, member) => (team, member))
            .Where(a => a.member.EnvironmentId == null)
            .GroupBy(a => a.member.UserId, a => a.team.TeamId)
            .ToDictionary(a => a.Key, a => (IReadOnlySet<int>)a.ToHashSet());

        var users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);

        foreach (var user in users)
        {
            // Users with no counted membership get an empty set, which clears any existing primary
            // team to null.
            var teamIds = teamIdsByUserId.GetValueOrDefault(user.UserId, ImmutableHashSet<int>.Empty);

            await UpdateUserAsync(user, teamIds, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task UpdateUserAsync(
        ServerUser user,
        IReadOnlySet<int> teamIds,
        CancellationToken cancellationToken)
    {
        int? newPrimaryTeamId = user.PrimaryTeamId;

        // Fall back to the lowest team ID if the current primary team is not one of the user's teams.
        if (!user.PrimaryTeamId.HasValue || !teamIds.Contains(user.PrimaryTeamId.Value))
        {
            // Teams {9, 3, 7} with primary 5 give 3. An empty set gives null, because of the cast
            // to int? before FirstOrDefault.
            newPrimaryTeamId = teamIds.Order().Cast<int?>().FirstOrDefault();
        }

        if (newPrimaryTeamId != user.PrimaryTeamId)
        {
            var storedUser = await _userDatabase.GetUserAsync(user.UserId, cancellationToken).ConfigureAwait(false);

            // Re-reading the user stops a primary team changed after GetAllUsersAsync from being
            // overwritten. Users deleted in the meantime are skipped.
            if (storedUser != null && storedUser.PrimaryTeamId == user.PrimaryTeamId)
            {
                await _userService.SetPrimaryTeamAsync(user.UserId, newPrimaryTeamId, cancellationToken)
                    .ConfigureAwait(false);
            }
        }
    }
}
