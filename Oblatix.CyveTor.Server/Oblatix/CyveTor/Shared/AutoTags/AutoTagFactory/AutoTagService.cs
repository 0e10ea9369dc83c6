using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Shared.AutoTags.AutoTagFactory.Helpers;
using Oblatix.CyveTor.Shared.CyveTorGrammar.QueryEvaluation;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Tags.Labels;

namespace Oblatix.CyveTor.Shared.AutoTags.AutoTagFactory;

/// <summary>
/// Computes the auto-tag activities from the activities the rules read. A rule's query reads the
/// fields name, group (keys and names of the group or of the tags), notes and device.
/// </summary>
public sealed class AutoTagService(
    ClientAutoTagSettings settings,
    IQueryEvaluationService queryEvaluationService,
    Func<AutoTagRuleTimeline, string[]> getMatchingTimelineKeys,
    Func<string, string?> getDeviceDisplayName)
{
    /// <summary>
    /// Per rule set, the merged time its rules match, less the tag timeline's time unless it is
    /// included; the activities' timeline is left for the caller to set.
    /// </summary>
    public IEnumerable<ActivityReportActivity> GetActivities(IReadOnlyDictionary<string, IAutoTagSourceActivity[]> sourceActivitiesByTimelineKey, string? tagTimelineKey)
    {
        var taggedTimes = settings.Options.IncludeTaggedTime || tagTimelineKey == null
            ? []
            : sourceActivitiesByTimelineKey.GetValueOrDefault(tagTimelineKey, []).Select(a => Interval.Create(a.StartTime, a.EndTime)).Union();
        var activityId = 0;
        foreach (var (autoTag, index) in settings.AutoTagSettings.AutoTags.Select((a, i) => (a, i)))
        {
            var times = autoTag.Rules.SelectMany(rule =>
            {
                var matches = queryEvaluationService.Compile(rule.Query);
                return getMatchingTimelineKeys(rule.Timeline)
                    .SelectMany(key => sourceActivitiesByTimelineKey.GetValueOrDefault(key, []))
                    .Where(a => matches(field => GetFieldValues(a, field)));
            }).Select(a => Interval.Create(a.StartTime, a.EndTime));

            var tags = autoTag.Name.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            var groupList = new ReportGroupList(index + 1, TagUtil.GetDisplayName(tags), null,
                tags.Select(t => new ReportGroup(t, t, TagUtil.DefaultColor, false, null, ReportGroupType.Tag) { IsBillable = t == TagLabels.Billable }).ToArray(), ReportGroupType.Tag);
            foreach (var (start, end) in AutoTagIntervals.Subtract(times.Union(), taggedTimes).Where(a => a.End > a.Start))
                yield return new ActivityReportActivity(++activityId, null!, groupList.Key, start, end) { GroupList = groupList, IsBillable = groupList.Groups.Any(g => g.IsBillable), Notes = autoTag.Notes };
        }
    }

    private IEnumerable<string> GetFieldValues(IAutoTagSourceActivity activity, string field)
    {
        var groups = activity.GroupList?.Groups ?? (activity.Group == null ? [] : [activity.Group]);
        IEnumerable<string?> values = field.ToLowerInvariant() switch
        {
            "name" => [activity.Name],
            "group" => groups.SelectMany(g => new[] { g.Key, g.Name }),
            "notes" => [activity.Notes],
            "device" => [getDeviceDisplayName(activity.Timeline.TimelineKey)],
            _ => []
        };
        return values.OfType<string>();
    }
}
