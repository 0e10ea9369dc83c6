using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

namespace Oblatix.CyveTor.Shared.Tagging;

/// <summary>
/// Copies a timeline's folders, groups, group lists and activities into another timeline; callers
/// hold the target's lock.
/// </summary>
public class TagImportService(ITimelineService timelineService)
{
    /// <summary>
    /// Merged, a folder or group with the key of one already in the target, and a group list of the
    /// same groups, is that one; every activity is added.
    /// </summary>
    public async Task ImportFromTimelineAsync(Timeline targetTimeline, Timeline sourceTimeline, TagMode tagMode, CancellationToken cancellationToken)
    {
        var source = await timelineService.GetChangeLogAsync(sourceTimeline.TimelineKey, cancellationToken).ConfigureAwait(false);
        var target = await timelineService.GetChangeLogAsync(targetTimeline.TimelineKey, cancellationToken).ConfigureAwait(false);

        var folders = Import(target, source, EntityTypes.Folder, a => a, IsSameKey);
        var groups = Import(target, source, EntityTypes.Group, a => MapId(a, "folderId", folders), IsSameKey);
        var groupLists = Import(target, source, EntityTypes.GroupList,
            a => a.With("groupIds", a.Get<int[]>("groupIds")?.Select(id => groups[id]).ToArray()),
            (a, b) => (a.Get<int[]>("groupIds") ?? []).Order().SequenceEqual((b.Get<int[]>("groupIds") ?? []).Order()));
        Import(target, source, EntityTypes.Activity, a => MapId(MapId(a, "groupId", groups), "groupListId", groupLists), (_, _) => false);

        await timelineService.SaveChangeLogAsync(targetTimeline, target, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The target's entity id by the source's.
    /// </summary>
    private static Dictionary<int, int> Import(ChangeLog target, ChangeLog source, string entityType, Func<EntityValues, EntityValues> map, Func<EntityValues, EntityValues, bool> isSame)
    {
        var existing = target.GetEntities(entityType);
        return source.GetEntities(entityType).ToDictionary(a => a.EntityId, a =>
        {
            var values = map(a.Values!);
            return (existing.FirstOrDefault(b => isSame(b.Values!, values)) ?? target.Set(entityType, values)).EntityId;
        });
    }

    private static bool IsSameKey(EntityValues a, EntityValues b) => a.Get<string>("key") is { } key && key == b.Get<string>("key");

    private static EntityValues MapId(EntityValues values, string field, Dictionary<int, int> ids)
        => values.Get<int?>(field) is { } id ? values.With(field, ids[id]) : values;
}
