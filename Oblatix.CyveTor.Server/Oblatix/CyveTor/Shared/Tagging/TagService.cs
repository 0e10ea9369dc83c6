/*
 * Tags are group entities matched by "key", falling back to "name"; tag combinations are
 * group-list entities holding "groupIds"; activities point at one through "groupId" or
 * "groupListId". Each public method hands its edit to UpdateAsync, which loads the timeline's
 * change log, notes each activity's combination name, applies the edit, renames the activities
 * whose combination name changed, and saves the log once. Edits that can leave two combinations
 * with the same tag set end with MergeSameLists, so at most one combination remains per tag set.
 */
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

namespace Oblatix.CyveTor.Shared.Tagging;

/// <summary>
/// Deletes, renames and recolours the tags (groups) and tag combinations (group lists) of a tag
/// timeline; callers hold the timeline's lock. An activity named by its tag combination takes the
/// combination's new name.
/// </summary>
public class TagService(ITimelineService timelineService)
{
    /// <summary>
    /// Deletes the tag combinations with their activities.
    /// </summary>
    public Task DeleteTagListsAsync(Timeline timeline, int[] groupListIds, CancellationToken cancellationToken)
        => UpdateAsync(timeline, changeLog => DeleteLists(changeLog, groupListIds), cancellationToken);

    /// <summary>
    /// Deletes the tags and takes them out of the tag combinations; a combination left without
    /// tags is deleted with its activities.
    /// </summary>
    public Task DeleteTagsAsync(Timeline timeline, int[] groupIds, CancellationToken cancellationToken)
        => UpdateAsync(timeline, changeLog =>
        {
            // Only combinations that hold at least one of the deleted tags are touched; all other
            // combinations keep their values.
            foreach (var groupList in changeLog.GetEntities(EntityTypes.GroupList).Where(a => GetGroupIds(a).Intersect(groupIds).Any()))
            {
                var left = GetGroupIds(groupList).Except(groupIds).ToArray();
                // A combination of only deleted tags has nothing left to hold, so it goes with its
                // activities, for example [4] when deleting 4; [4, 7] becomes [7] instead.
                if (left.Length == 0)
                    DeleteLists(changeLog, [groupList.EntityId]);
                else
                    changeLog.Set(EntityTypes.GroupList, groupList.Values!.With("groupIds", left), groupList.EntityId);
            }
            // Activities tagged directly with a deleted tag through "groupId" are deleted as well,
            // not just moved to another tag.
            foreach (var activity in changeLog.GetEntities(EntityTypes.Activity).Where(a => a.Values!.Get<int?>("groupId") is { } id && groupIds.Contains(id)))
                changeLog.Delete(EntityTypes.Activity, activity.EntityId);
            foreach (var group in changeLog.GetEntities(EntityTypes.Group).Where(a => groupIds.Contains(a.EntityId)))
                changeLog.Delete(EntityTypes.Group, group.EntityId);
            // Removing a tag can make two combinations equal, such as [4, 7] and [7] after
            // deleting 4, so they are merged into one.
            MergeSameLists(changeLog);
        }, cancellationToken);

    /// <summary>
    /// Renames the tags; with merge, a tag of the new name already there takes their place.
    /// </summary>
    public Task RenameTagsAsync(Timeline timeline, int[] groupIds, string newName, bool merge, CancellationToken cancellationToken)
        => UpdateAsync(timeline, changeLog =>
        {
            // The renamed tags are excluded from the search, so a tag can't match itself and be
            // merged into itself.
            var existing = merge ? FindGroup(changeLog, newName, groupIds) : null;
            foreach (var group in changeLog.GetEntities(EntityTypes.Group).Where(a => groupIds.Contains(a.EntityId)))
            {
                // With no tag to merge into, each renamed tag keeps its id and takes the new text
                // as both name and key.
                if (existing == null)
                {
                    changeLog.Set(EntityTypes.Group, group.Values!.With("name", newName).With("key", newName), group.EntityId);
                    continue;
                }
                // The merged tag's id replaces the renamed one in every combination, and Distinct
                // drops the repeat: renaming 3 into existing 5 turns [3, 5] into [5, 5] and then
                // [5].
                foreach (var groupList in changeLog.GetEntities(EntityTypes.GroupList).Where(a => GetGroupIds(a).Contains(group.EntityId)))
                    changeLog.Set(EntityTypes.GroupList, groupList.Values!.With("groupIds",
                        GetGroupIds(groupList).Select(id => id == group.EntityId ? existing.Value : id).Distinct().ToArray()), groupList.EntityId);
                foreach (var activity in changeLog.GetEntities(EntityTypes.Activity).Where(a => a.Values!.Get<int?>("groupId") == group.EntityId))
                    changeLog.Set(EntityTypes.Activity, activity.Values!.With("groupId", existing.Value), activity.EntityId);
                // The tag is deleted only after its combinations and activities have been moved to
                // the existing tag, so none still point at it.
                changeLog.Delete(EntityTypes.Group, group.EntityId);
            }
            // Swapping ids can give two combinations the same tags, as [3] and [5] both becoming
            // [5].
            MergeSameLists(changeLog);
        }, cancellationToken);

    /// <summary>
    /// Gives the tag combinations the tags of their new names, existing tags reused and missing
    /// ones created. With merge, combinations of the same tags become one; deleteUnusedTags drops
    /// the tags no combination or activity holds any more.
    /// </summary>
    public Task RenameTagListsAsync(Timeline timeline, TagListNewName[] newNames, bool merge, bool deleteUnusedTags, CancellationToken cancellationToken)
        => UpdateAsync(timeline, changeLog =>
        {
            foreach (var (groupListId, newName) in newNames)
            {
                var groupList = changeLog.GetEntities(EntityTypes.GroupList).FirstOrDefault(a => a.EntityId == groupListId);
                // Ids that aren't in the timeline are skipped silently.
                if (groupList == null)
                    continue;
                // Each tag of the new name reuses a tag whose key or name matches, in any case,
                // and a new tag is created only when there is none.
                var ids = newName.GetAllSingleTagsInSingleCasingFromTagCombination().Select(tag => FindGroup(changeLog, tag, [])
                    ?? changeLog.Set(EntityTypes.Group, EntityValues.CreateNonNullValues([new("name", tag), new("key", tag)])).EntityId).ToArray();
                changeLog.Set(EntityTypes.GroupList, groupList.Values!.With("groupIds", ids), groupListId);
            }
            // Without merge, two combinations may end up with the same tags.
            if (merge)
                MergeSameLists(changeLog);
            if (!deleteUnusedTags)
                return;
            // Tags still in use are those in any combination or set as an activity's "groupId"; an
            // activity without one adds 0.
            var used = changeLog.GetEntities(EntityTypes.GroupList).SelectMany(GetGroupIds)
                .Concat(changeLog.GetEntities(EntityTypes.Activity).Select(a => a.Values!.Get<int?>("groupId") ?? 0)).ToHashSet();
            foreach (var group in changeLog.GetEntities(EntityTypes.Group).Where(a => !used.Contains(a.EntityId)))
                changeLog.Delete(EntityTypes.Group, group.EntityId);
        }, cancellationToken);

    /// <summary>
    /// Sets the colours of the tag combinations, and of the tags in groupColors (colour, and
    /// whether the tag's colour is skipped in its combinations).
    /// </summary>
    public Task ChangeTagListsColorAsync(Timeline timeline, IReadOnlyDictionary<int, string> colors, IReadOnlyDictionary<int, Tuple<string, bool>> groupColors,
        CancellationToken cancellationToken)
        => UpdateAsync(timeline, changeLog =>
        {
            foreach (var groupList in changeLog.GetEntities(EntityTypes.GroupList).Where(a => colors.ContainsKey(a.EntityId)))
                changeLog.Set(EntityTypes.GroupList, groupList.Values!.With("color", colors[groupList.EntityId]), groupList.EntityId);
            foreach (var group in changeLog.GetEntities(EntityTypes.Group).Where(a => groupColors.ContainsKey(a.EntityId)))
                changeLog.Set(EntityTypes.Group, group.Values!.With("color", groupColors[group.EntityId].Item1)
                    .With("skipColor", groupColors[group.EntityId].Item2), group.EntityId);
        }, cancellationToken);

    private async Task UpdateAsync(Timeline timeline, Action<ChangeLog> update, CancellationToken cancellationToken)
    {
        var changeLog = await timelineService.GetChangeLogAsync(timeline.TimelineKey, cancellationToken).ConfigureAwait(false);
        var namesBefore = GetActivityTagCombinations(changeLog);
        update(changeLog);
        // Activities whose combination name is null, or is the same as before the edit, keep their
        // names.
        foreach (var (activityId, name) in GetActivityTagCombinations(changeLog).Where(a => a.Value != null && namesBefore.GetValueOrDefault(a.Key) != a.Value))
        {
            var activity = changeLog.GetEntities(EntityTypes.Activity).First(a => a.EntityId == activityId);
            // Only an activity that already has a name is renamed; one without a name is left
            // without one.
            if (activity.Values!.Get<string>("name") != null)
                changeLog.Set(EntityTypes.Activity, activity.Values.With("name", name), activityId);
        }
        await timelineService.SaveChangeLogAsync(timeline, changeLog, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Each activity's tag combination name: its tags' keys joined, as reports read it.
    /// </summary>
    private static Dictionary<int, string?> GetActivityTagCombinations(ChangeLog changeLog)
    {
        // A tag with neither key nor name is shown by its id, so every tag has some text for the
        // combination name.
        var keys = changeLog.GetEntities(EntityTypes.Group).ToDictionary(a => a.EntityId, a => a.Values!.Get<string>("key") ?? a.Values.Get<string>("name") ?? a.EntityId.ToString());
        // Ids of tags no longer in the log are left out, so a combination's name holds only the
        // tags that still exist.
        var names = changeLog.GetEntities(EntityTypes.GroupList)
            .ToDictionary(a => a.EntityId, a => TagUtil.GetDisplayName(GetGroupIds(a).Where(keys.ContainsKey).Select(id => keys[id])));
        // An activity without "groupListId" is looked up as 0, which gives null unless a
        // combination has that id.
        return changeLog.GetEntities(EntityTypes.Activity).ToDictionary(a => a.EntityId, a => names.GetValueOrDefault(a.Values!.Get<int?>("groupListId") ?? 0));
    }

    private static void DeleteLists(ChangeLog changeLog, int[] groupListIds)
    {
        // The activities are deleted before their combinations, so none is left pointing at a
        // deleted combination.
        foreach (var activity in changeLog.GetEntities(EntityTypes.Activity).Where(a => a.Values!.Get<int?>("groupListId") is { } id && groupListIds.Contains(id)))
            changeLog.Delete(EntityTypes.Activity, activity.EntityId);
        foreach (var groupList in changeLog.GetEntities(EntityTypes.GroupList).Where(a => groupListIds.Contains(a.EntityId)))
            changeLog.Delete(EntityTypes.GroupList, groupList.EntityId);
    }

    /// <summary>
    /// Tag combinations of the same tags become the first of them.
    /// </summary>
    private static void MergeSameLists(ChangeLog changeLog)
    {
        // Combinations are grouped by their sorted tag ids, so [2, 1] and [1, 2] both give "1,2"
        // and count as the same; a combination without "groupIds" gives "".
        foreach (var same in changeLog.GetEntities(EntityTypes.GroupList).GroupBy(a => string.Join(",", GetGroupIds(a).Order())).Where(a => a.Count() > 1))
        {
            // The first combination of each group stays, and its activities keep their
            // "groupListId"; the others are moved onto it and then deleted.
            var duplicateIds = same.Skip(1).Select(a => a.EntityId).ToArray();
            foreach (var activity in changeLog.GetEntities(EntityTypes.Activity).Where(a => a.Values!.Get<int?>("groupListId") is { } id && duplicateIds.Contains(id)))
                changeLog.Set(EntityTypes.Activity, activity.Values!.With("groupListId", same.First().EntityId), activity.EntityId);
            foreach (var id in duplicateIds)
                changeLog.Delete(EntityTypes.GroupList, id);
        }
    }

    /// <summary>
    /// The match is case-insensitive and compares the key, or the name for a tag without a key; the
    /// first match wins and null means none.
    /// </summary>
    private static int? FindGroup(ChangeLog changeLog, string key, int[] exceptIds)
        => changeLog.GetEntities(EntityTypes.Group).FirstOrDefault(a => !exceptIds.Contains(a.EntityId)
            && string.Equals(a.Values!.Get<string>("key") ?? a.Values.Get<string>("name"), key, StringComparison.OrdinalIgnoreCase))?.EntityId;

    /// <summary>
    /// A combination without "groupIds" counts as having no tags, which never throws.
    /// </summary>
    private static int[] GetGroupIds(Change groupList) => groupList.Values!.Get<int[]>("groupIds") ?? [];
}
