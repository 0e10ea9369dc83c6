/*
 * Converts one activity report entry into a flat search result record, formatting times as
 * sortable strings and falling back from the activity's group to its group list for type, key and
 * color.
 */
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.TranslationServices;
using System;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Search.UiRequests;

public record SearchResponseActivityItem(
	int ActivityId,
	string EnvironmentId,
	string TimelineKey,
	string Title,
	string Start,
	string End,
	double Duration,
	int ReportGroupType,
	string? ColorGroupKey,
	string Color,
	string IconHash,
	bool IsBillable,
	string DetailsDescription
) : SearchResponseItem
{
	public static SearchResponseActivityItem Create(ActivityReportActivity activity, ITranslation translation)
	{
		// Title treats the name as a tag combination when GroupListId is set, else uses the group
		// name if the name is empty. Duration subtracts the DateTime parts, so 09:00 to 10:30
		// gives 5400. IsBillable prefers the activity's flag, then the group's, else false.
		return new SearchResponseActivityItem
		(
			activity.ActivityId,
			activity.Timeline.EnvironmentId,
			activity.Timeline.TimelineKey,
			activity.GroupListId != null
				? TagUtil.GetTagCombinationDisplayName(activity.Name)
				: string.IsNullOrEmpty(activity.Name)
					? activity.Group.Name
					: activity.Name,
			activity.StartTime.ToString("s"),
			activity.EndTime.ToString("s"),
			(activity.EndTime.DateTime - activity.StartTime.DateTime).TotalSeconds,
			(int) (activity.Group?.ReportGroupType ?? activity.GroupList.ReportGroupType),
			activity.Group?.Key ?? activity.GroupList.Key,
			GetColor(activity),
			activity.Group?.Icon16 == null
				? GetColor(activity)
				: HashHelper.GetIconHash(activity.Group.Icon16),
			activity.IsBillable ?? activity.Group?.IsBillable == true,
			activity.GetDetailsDescription(translation)
		);
	}

	/// <summary>
	/// Group color wins; otherwise TagUtil derives it from the group list.
	/// </summary>
	private static string GetColor(ActivityReportActivity activity) =>
		activity.Group?.Color ??
		TagUtil.GetColor(activity.GroupList.Color, activity.GroupList.Groups, g => g.Color, g => g.SkipColor);
}
