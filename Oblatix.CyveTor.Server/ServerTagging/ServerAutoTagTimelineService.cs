using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.ServerTagging;

/// <summary>
/// Each user's auto-tag timeline, which holds the user's auto-tag settings: the last updated of the
/// user's timelines of that schema.
/// </summary>
public class ServerAutoTagTimelineService(ITimelineService timelineService, TimelineFilterFactory timelineFilterFactory)
{
    /// <summary>
    /// Null when the user has none, or the signed-in user doesn't hold the operation over the user.
    /// </summary>
    public async Task<Timeline?> GetAutoTagTimelineAsync(int userId, Operation operation, CancellationToken cancellationToken)
    {
        var filter = await timelineFilterFactory.CreateAsync(operation, new TimelineFilterCriteria(null, [userId]), cancellationToken).ConfigureAwait(false);
        return (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => filter(a) && a.OwnerId == userId && a.Schema?.Type.Name == ChangeLogSchemas.AutoTag.Type.Name)
            .MaxBy(a => a.UpdatedUtcTime);
    }
}
