using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Controllers.Api;

public class TimelinesHandlerHelper(ITimelineService timelineService, TimelineServiceHelper timelineServiceHelper,
    TimelineEnvironmentDatabase timelineEnvironmentDatabase, IUserDatabase userDatabase)
{
    /// <summary>
    /// The timelines for the web pages, limited to the keys, the owner and the environment given
    /// (none for null), or to the timelines of users visible to the current user; with every
    /// environment and user.
    /// </summary>
    public async Task<GetTimelinesResult> GetTimelinesForWebsiteAsync(string[]? timelineKeys, bool visibleOnly, int? ownerId, string? environmentId, CancellationToken cancellationToken)
    {
        var timelines = visibleOnly
            ? await timelineServiceHelper.GetTimelinesVisibleToCurrentUserAsync(cancellationToken).ConfigureAwait(false)
            : await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);
        return new GetTimelinesResult(
            timelines.Where(a => (timelineKeys == null || timelineKeys.Contains(a.TimelineKey)) && (ownerId == null || a.OwnerId == ownerId) &&
                                 (environmentId == null || a.EnvironmentId == environmentId)).ToArray(),
            await timelineEnvironmentDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false),
            (await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(a => a.UserId));
    }
}
