using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Teams;

/// <summary>
/// Drops from every team the members whose user no longer exists or is marked as deleted.
/// </summary>
public class TeamGarbageCollector(TeamDatabase teamDatabase, IUserDatabase userDatabase)
{
    public async Task CollectAsync(CancellationToken cancellationToken)
    {
        // The users read leave out those marked as deleted.
        var userIds = (await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false)).Select(a => a.UserId).ToHashSet();
        foreach (var team in await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
        {
            // Only a changed team is saved, so the run its TeamSaved schedules finds nothing to
            // drop and saves nothing.
            if (!team.Members.All(a => userIds.Contains(a.UserId)))
                await teamDatabase.SaveAsync(team.SetMembers(team.Members.Where(a => userIds.Contains(a.UserId))), cancellationToken).ConfigureAwait(false);
        }
    }
}
