using Oblatix.CyveTor.Server.Users.Filtering;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Timelines;

public class TimelineServiceHelper(ITimelineService timelineService, VisibleUsersChecker visibleUsersChecker)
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
}
