/*
 * Loads a timeline's change log, sets the color on the chosen group entities and saves the log
 * back. The save goes through SaveChangeLogAsync, which also updates the timeline record and its
 * activity summary.
 */
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

namespace Oblatix.CyveTor.Shared.Tagging;

/// <summary>
/// Changes a timeline's groups; callers hold the timeline's lock.
/// </summary>
public class GroupService(ITimelineService timelineService)
{
    public async Task ChangeGroupColorAsync(Timeline timeline, int[] groupIds, string color, CancellationToken cancellationToken)
    {
        var changeLog = await timelineService.GetChangeLogAsync(timeline.TimelineKey, cancellationToken).ConfigureAwait(false);
        // Ids with no matching group are ignored; each match is written back with its values plus
        // the "color" field.
        foreach (var group in changeLog.GetEntities(EntityTypes.Group).Where(a => groupIds.Contains(a.EntityId)))
            changeLog.Set(EntityTypes.Group, group.Values!.With("color", color), group.EntityId);
        // The log is saved even when no group matched.
        await timelineService.SaveChangeLogAsync(timeline, changeLog, cancellationToken).ConfigureAwait(false);
    }
}
