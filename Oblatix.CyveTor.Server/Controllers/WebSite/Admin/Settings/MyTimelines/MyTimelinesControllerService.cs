/*
 * Merges one timeline's tags into its owner's server tag timeline and then deletes the source
 * timeline. The caller must hold EditTimelines; the source must exist, its owner must have a
 * server tag timeline, and the two must differ, otherwise a not-found or validation exception is
 * thrown before anything changes. Tags are imported in merge mode under an update lock on the
 * target, then the source is deleted under its own update lock, each lock waiting up to ten
 * seconds.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Locking;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

public class MyTimelinesControllerService
{
    private readonly ITimelineService _timelineService;
    private readonly ServerTagTimelineService _serverTagTimelineService;
    private readonly TagImportService _tagImportService;
    private readonly TimelineLockService _timelineLockService;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    public MyTimelinesControllerService(ITimelineService timelineService,
        ServerTagTimelineService serverTagTimelineService,
        TagImportService tagImportService,
        TimelineLockService timelineLockService,
        IAuthorizationTokenAccessor authorizationTokenAccessor)
    {
        _timelineService = timelineService;
        _serverTagTimelineService = serverTagTimelineService;
        _tagImportService = tagImportService;
        _timelineLockService = timelineLockService;
        _authorizationTokenAccessor = authorizationTokenAccessor;
    }

    public async Task MergeTimelineIntoServerTagTimelineAsync(string sourceTimelineKey,
        CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditTimelines);

        var sourceTimeline = await _timelineService.GetTimelineAsync(sourceTimelineKey).ConfigureAwait(false);
        if (sourceTimeline == null)
            throw new NotFoundException($"Timeline {sourceTimelineKey} not found!");

        var serverTagTimeline =
            await _serverTagTimelineService.GetServerTagTimelineAsync(sourceTimeline.OwnerId, cancellationToken)
                .ConfigureAwait(false);

        if (serverTagTimeline == null)
            throw new OperationValidationException($"Server tag timeline for user {sourceTimeline.OwnerId} not found!");

        // Without this check the delete step would remove the server tag timeline itself after
        // importing into it.
        if (serverTagTimeline.TimelineKey == sourceTimeline.TimelineKey)
            throw new OperationValidationException("Cannot merge same timeline!");

        // The locks are taken one after the other, and the first is released before the second is
        // requested, so both timelines are never held together; if the delete fails, the imported
        // tags remain and so does the source.
        using (await _timelineLockService.LockTimelineForUpdateAsync(serverTagTimeline.TimelineKey,
                       TimeSpan.FromSeconds(10), cancellationToken).ConfigureAwait(false))
        {
            await _tagImportService.ImportFromTimelineAsync(serverTagTimeline, sourceTimeline, TagMode.Merge,
                cancellationToken).ConfigureAwait(false);
        }

        using (await _timelineLockService.LockTimelineForUpdateAsync(sourceTimeline.TimelineKey,
                       TimeSpan.FromSeconds(10), cancellationToken).ConfigureAwait(false))
        {
            await _timelineService.DeleteTimelineAsync(sourceTimeline.TimelineKey, "Merged into server tag timeline",
                cancellationToken: cancellationToken).ConfigureAwait(false);
        }
    }
}
