using System.Security;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Users.Filtering;
using Oblatix.CyveTor.Shared.TimelineEntities;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Timelines;

public class TimelineServiceHelper(ITimelineService timelineService, VisibleUsersChecker visibleUsersChecker, IUserAccessor userAccessor,
    IAuthorizationTokenAccessor authorizationTokenAccessor, AuthorizationReader authorizationReader)
{
    /// <summary>
    /// The timelines of the users the current user may see, its own included.
    /// </summary>
    public async Task<Timeline[]> GetTimelinesVisibleToCurrentUserAsync(CancellationToken cancellationToken)
    {
        var userIds = (await visibleUsersChecker.GetAllUsersVisibleToCurrentUserAsync(cancellationToken).ConfigureAwait(false))
            .Select(a => a.UserId).ToHashSet();
        return (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => userIds.Contains(a.OwnerId)).ToArray();
    }

    /// <summary>
    /// The timeline, when the current user owns it or holds the access's operation over its owner;
    /// 404 for a missing one, 403 without access.
    /// </summary>
    public async Task<Timeline> GetTimelineAsync(string timelineKey, TimelineAccessType accessType, CancellationToken cancellationToken = default)
    {
        var timeline = await timelineService.GetTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false)
                       ?? throw new NotFoundException($"Timeline {timelineKey} not found.");
        if (!await HasAccessToTimelineAsync(timeline.OwnerId, null, null, accessType, cancellationToken).ConfigureAwait(false))
            throw new SecurityException($"{accessType} of timeline {timelineKey} is not allowed.");
        return timeline;
    }

    /// <summary>
    /// Whether the current user is the timeline's owner or holds EditContent over the owner, on
    /// any of the owner's devices.
    /// </summary>
    public async Task<bool> HasAccessToTimelineAsync(int ownerId, string? deviceDisplayName, string? environmentId, TimelineAccessType accessType, CancellationToken cancellationToken)
        => ownerId == userAccessor.User.UserId
           || await authorizationReader.IsAuthorizedAsync(authorizationTokenAccessor.Token, ownerId, Operation.EditContent, cancellationToken).ConfigureAwait(false);
}
