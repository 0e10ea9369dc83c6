/*
 * Wraps the activity reader so that category timeline keys ("CyveTor/Categories/<owner id>") are
 * computed rather than read. Other keys are passed to the inner reader first, unchanged. For each
 * owner named by a category key, the owner's application and document activities are read. Those
 * whose group has a category are yielded again, moved onto a generated timeline and regrouped
 * under the category name.
 */
using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Reporting.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories;

/// <summary>
/// Reads a user's generated categories timeline: the activities of the user's application and
/// document timelines whose group has a category, under that category. Other timelines are read as
/// they are.
/// </summary>
public class CategoriesActivityReader(IActivityReader activityReader, ITimelineService timelineService,
    AssignmentUpdaterFactory assignmentUpdaterFactory, CategoryDatabase categoryDatabase) : IActivityReader
{
    private const string TimelineType = "CyveTor/Categories";

    public async IAsyncEnumerable<ActivityReportActivity> GetAsync(GetActivitiesQuery query, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Only General queries are accepted; any other query type throws at this cast.
        var general = (GetActivitiesQuery.General)query;
        // Keys are split by prefix. The inner reader never sees category keys, and those keys are
        // handled below.
        var categoryTimelineKeys = general.TimelineKeys.Where(a => a.StartsWith(TimelineType + "/")).ToArray();
        await foreach (var activity in activityReader.GetAsync(general with { TimelineKeys = general.TimelineKeys.Except(categoryTimelineKeys).ToArray() }, cancellationToken).ConfigureAwait(false))
            yield return activity;
        // Without category keys, the timelines, assignments and categories are never loaded.
        if (categoryTimelineKeys.Length == 0)
            yield break;

        var timelines = await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);
        var assignments = await assignmentUpdaterFactory.GetAllAsync(cancellationToken).ConfigureAwait(false);
        var categories = (await categoryDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(a => a.CategoryId);
        // The owner id is the text after the prefix: "CyveTor/Categories/12" gives 12. Text that
        // is not a number gives 0. Duplicates are read once.
        foreach (var ownerId in categoryTimelineKeys.Select(a => int.TryParse(a[(TimelineType.Length + 1)..], out var id) ? id : 0).Distinct())
        {
            // Both the owner's own assignments and those made without multitenancy count. When a
            // group has several, the first in the assignment list wins. A category id with no
            // stored category maps to null, and that group's activities are skipped.
            var categoriesByGroupKey = assignments.Where(a => a.CategoryId != null && (a.UserId == ownerId || a.UserId == CategoriesAutomaticAssignmentService.NoTenantUserId))
                .GroupBy(a => a.GroupKey).ToDictionary(a => a.Key, a => categories.GetValueOrDefault(a.First().CategoryId!.Value));
            // Every yielded activity points at this one generated timeline, whose key is built
            // from the type and owner.
            var timeline = new Timeline(ProductivityAndCategoriesTimelineKeyFormatter.Format(TimelineType, ownerId), ownerId) { Schema = new ChangeLogSchema(new(TimelineType)) };
            // The sources are the owner's application and document timelines, the same kinds the
            // automatic assignment categorises.
            var sourceKeys = timelines.Where(a => a.OwnerId == ownerId && a.Schema?.Type.Name is "CyveTor/Applications" or "CyveTor/Documents").Select(a => a.TimelineKey).ToArray();
            await foreach (var activity in activityReader.GetAsync(general with { TimelineKeys = sourceKeys }, cancellationToken).ConfigureAwait(false))
            {
                // Activities with no group, or a group without a category, are left out. The rest
                // keep their times but lose their group list and take a category group with the
                // default colour.
                if (activity.Group != null && categoriesByGroupKey.GetValueOrDefault(activity.Group.Key) is { } category)
                    yield return activity with
                    {
                        Timeline = timeline, GroupList = null,
                        Group = new ReportGroup(category.Name, category.Name, TagUtil.DefaultColor, false, null, ReportGroupType.Activity)
                    };
            }
        }
    }
}
