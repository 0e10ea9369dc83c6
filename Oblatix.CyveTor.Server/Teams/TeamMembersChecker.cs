using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.Teams;

public class TeamMembersChecker(IAuthorizationTokenAccessor authorizationTokenAccessor, IUserAccessor userAccessor, TeamDatabase teamDatabase)
{
    /// <summary>
    /// The members, other than the current user, of the teams the operation is held over.
    /// </summary>
    public async Task<TeamMember[]> GetOtherTeamMembersCurrentUserIsAuthorizedAsync(Operation operation, CancellationToken cancellationToken)
    {
        var teamIds = authorizationTokenAccessor.Token.GetAuthorizedTeamIds(operation);
        return (await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => teamIds.Contains(a.TeamId))
            .SelectMany(a => a.Members)
            .Where(a => a.UserId != userAccessor.User.UserId)
            .DistinctBy(a => a.UserId)
            .ToArray();
    }
}
