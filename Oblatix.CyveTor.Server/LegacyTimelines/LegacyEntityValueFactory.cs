/*
 * Builds EntityValues for folders, groups, group lists and activities from resource objects.
 * String resource ids are mapped to numeric entity ids through dictionaries of Change keyed by
 * those ids. For groups and activities, values parsed from the resource's text data come first,
 * followed by the resource's own fields.
 */
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

namespace Oblatix.CyveTor.Server.LegacyTimelines;

public static class LegacyEntityValueFactory
{
	public static EntityValues CreateFolder(FolderResource folder)
	{
		return EntityValues.CreateNonNullValues(new KeyValuePair<string, object>[]
		{
			new("name", folder.DisplayName),
			new("color", folder.Color),
			new("key", folder.DisplayKey),
		});
	}

	public static EntityValues CreateGroup(GroupResource group, Dictionary<string, Change> folders)
	{
		var clientTextDataValues = LegacyEntityTextDataHelper.GetValuesFromTextData(group.TextData).ToArray();
		// DisplayName is added only when the text data has no "name" pair with a value. For
		// example, <Name>X</Name> already supplies ("name", "X").
		if (clientTextDataValues.All(a => a.Key != "name" || a.Value == null))
		{
			clientTextDataValues = clientTextDataValues.Append(new KeyValuePair<string, object>("name", group.DisplayName)).ToArray();
		}

		// A non-null FolderId must be a key in folders, otherwise the dictionary indexer throws
		// KeyNotFoundException.
		return EntityValues.CreateNonNullValues(clientTextDataValues
			.Append(new KeyValuePair<string, object>("color", group.Color))
			.Append(new KeyValuePair<string, object>("skipColor", group.SkipColor))
			.Append(new KeyValuePair<string, object>("icon16", group.Icon16))
			.Append(new KeyValuePair<string, object>("icon32", group.Icon32))
			.Append(new KeyValuePair<string, object>("folderId", group.FolderId != null ? folders[group.FolderId].EntityId : (int?)null))
			.Append(new KeyValuePair<string, object>("key", group.DisplayKey))
			.ToArray());
	}

	public static EntityValues CreateGroupList(GroupListResource groupList, Dictionary<string, Change> groups)
	{
		// Every id in GroupIds must be present in groups, or the indexer throws. The entity ids
		// keep the order of GroupIds.
		return EntityValues.CreateNonNullValues(new KeyValuePair<string, object>[]
		{
			new("color", groupList.Color),
			new(
				"groupIds",
				groupList.GroupIds.Select(a => groups[a].EntityId).ToArray()),
		});
	}

	public static EntityValues CreateActivity(ActivityResource activity, bool setName, Dictionary<string, Change> groups, Dictionary<string, Change> groupLists)
	{
		// An activity whose start and end do not form a valid interval produces null instead of
		// values, so callers must handle a null result.
		var activityTimeInterval = ActivityTimeInterval.CreateValidOrNull(activity.StartTime, activity.EndTime);
		if (activityTimeInterval == null)
			return null;

		// When setName is false, the name pair is appended with a null value rather than being
		// left out.
		return EntityValues.CreateNonNullValues(LegacyEntityTextDataHelper.GetValuesFromTextData(activity.TextData)
			.Append(new KeyValuePair<string, object>("name", setName ? activity.DisplayName : null))
			.Append(new KeyValuePair<string, object>("groupId", activity.GroupId != null ? groups[activity.GroupId].EntityId : (int?)null))
			.Append(new KeyValuePair<string, object>("groupListId", activity.GroupListId != null ? groupLists[activity.GroupListId].EntityId : (int?)null))
			.Append(new KeyValuePair<string, object>("isActive", activity.IsActive))
			.Append(activityTimeInterval.CreateFieldValue()).ToArray());
	}
}
