/*
 * Finds a timeline by its publish key, loads its change log and searches the log's group or
 * group-list entities for one whose key equals a common id. It returns that entity's local id, or
 * null. Both public methods call GetChangeLogAsync, which lists every timeline and loads a change
 * log on each call, so nothing is kept between calls. A group's key comes from GetKey, and a group
 * list's key is the display name built from its member groups' keys. Both lookups must use the
 * same GetKey for the ids to line up across timelines.
 */
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// Finds a timeline's group or group list by the common id it shares with other users' timelines
/// (<see cref="ReportGroup.CommonId"/>, <see cref="ActivityReportActivity.CommonGroupListId"/>).
/// </summary>
public class EntityReportDatabase(Lazy<ITimelineService> timelineService)
{
    /// <summary>
    /// Null when no timeline has the publish key or no group's key equals commonId; if several
    /// groups share the key, the first one found wins.
    /// </summary>
    public async Task<int?> GetGroupIdAsync(string publishKey, string commonId, CancellationToken cancellationToken)
    {
        var changeLog = await GetChangeLogAsync(publishKey, cancellationToken).ConfigureAwait(false);
        return changeLog?.GetEntities(EntityTypes.Group).FirstOrDefault(a => GetKey(a) == commonId)?.EntityId;
    }

    public async Task<int?> GetGroupListIdAsync(string publishKey, string commonId, CancellationToken cancellationToken)
    {
        var changeLog = await GetChangeLogAsync(publishKey, cancellationToken).ConfigureAwait(false);
        if (changeLog == null)
            return null;
        // Maps each group's entity id to its key, so the member ids of a group list can be turned
        // into keys.
        var keys = changeLog.GetEntities(EntityTypes.Group).ToDictionary(a => a.EntityId, GetKey);
        // A missing "groupIds" value counts as empty, and member ids with no group entity are
        // skipped before the display name is built.
        return changeLog.GetEntities(EntityTypes.GroupList)
            .FirstOrDefault(a => TagUtil.GetDisplayName((a.Values!.Get<int[]>("groupIds") ?? []).Where(keys.ContainsKey).Select(id => keys[id])) == commonId)?.EntityId;
    }

    private async Task<ChangeLog?> GetChangeLogAsync(string publishKey, CancellationToken cancellationToken)
    {
        // Timelines are matched by publish key, but the change log is then loaded by the timeline
        // key.
        var timeline = (await timelineService.Value.GetTimelinesAsync(cancellationToken).ConfigureAwait(false)).FirstOrDefault(a => a.PublishKey == publishKey);
        return timeline == null ? null : await timelineService.Value.GetChangeLogAsync(timeline.TimelineKey, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Falls back from "key" to "name" to the entity id as text; a group with neither value and id
    /// 7 gets the key "7".
    /// </summary>
    private static string GetKey(Change group) => group.Values!.Get<string>("key") ?? group.Values.Get<string>("name") ?? group.EntityId.ToString();
}
