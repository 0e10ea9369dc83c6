/*
 * A team qualifies as a user's primary team only when the user belongs to it without an
 * EnvironmentId.
 */
using Oblatix.CyveTor.Shared.Teams;
using System.Linq;

namespace Oblatix.CyveTor.Server.PrimaryTeams;

public static class PrimaryTeamExtensions
{
    public static bool CanBePrimaryTeamForUser(this Team team, int userId)
    {
        return team.Members.Any(a => a.UserId == userId && a.EnvironmentId is null);
    }
}
