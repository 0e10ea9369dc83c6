using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Timelines.Filtering;

/// <summary>
/// Makes the filters of the timelines a caller asks for, limited to the owners the current user
/// holds the operation over, and itself.
/// </summary>
public class TimelineFilterFactory(IUserAccessor userAccessor, IUserDatabase userDatabase, AuthorizationReader authorizationReader, TeamDatabase teamDatabase)
{
    /// <summary>
    /// <see cref="TimelineFilters.NoTimelines"/> when no owner is left.
    /// </summary>
    public async Task<Func<Timeline, bool>> CreateAsync(Operation operation, TimelineFilterCriteria criteria, CancellationToken cancellationToken = default)
    {
        var user = userAccessor.User;
        var users = await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
        var ownerIds = (await authorizationReader.GetTargetUsersForOperationAsync(AuthorizationUser.Create(user), operation, users, cancellationToken).ConfigureAwait(false))
            .Select(a => a.UserId).Append(user.UserId).ToHashSet();
        if (criteria.UserIds != null)
            ownerIds.IntersectWith(criteria.UserIds);
        if (criteria.TeamId is { } teamId)
            ownerIds.IntersectWith((await teamDatabase.GetAsync(teamId, cancellationToken).ConfigureAwait(false))?.Members.Select(a => a.UserId) ?? []);
        return ownerIds.Count == 0 ? TimelineFilters.NoTimelines : timeline => ownerIds.Contains(timeline.OwnerId);
    }
}
