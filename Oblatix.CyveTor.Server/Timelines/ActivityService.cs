/*
 * Reads the timeline's change log, marks the requested activity entities deleted in it and saves
 * it back, all while the timeline's update lock, awaited for up to ten seconds, is held.
 */
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;
using Oblatix.CyveTor.Shared.Timelines.Locking;

namespace Oblatix.CyveTor.Server.Timelines;

/// <summary>
/// Changes the activities of a timeline under the timeline's lock.
/// </summary>
public class ActivityService(ITimelineService timelineService, TimelineLockService timelineLockService)
{
    /// <summary>
    /// Deletes those of the activities the timeline holds.
    /// </summary>
    public async Task DeleteActivitiesAsync(Timeline timeline, int[] activityIds, CancellationToken cancellationToken = default)
    {
        // The lock is released only when the method returns, so the read and the save both happen
        // while it is held.
        using var _ = await timelineLockService.LockTimelineForUpdateAsync(timeline.TimelineKey, TimeSpan.FromSeconds(10), cancellationToken).ConfigureAwait(false);
        var changeLog = await timelineService.GetChangeLogAsync(timeline.TimelineKey, cancellationToken).ConfigureAwait(false);
        // Ids the timeline lacks are skipped, and repeated ids delete an activity only once.
        foreach (var activity in changeLog.GetEntities(EntityTypes.Activity).Where(a => activityIds.Contains(a.EntityId)))
            changeLog.Delete(EntityTypes.Activity, activity.EntityId);
        // Saved even when no activity matched.
        await timelineService.SaveChangeLogAsync(timeline, changeLog, cancellationToken).ConfigureAwait(false);
    }
}
