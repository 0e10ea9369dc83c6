/*
 * Streams the activities of the query's timelines within From and To, and keeps those that start
 * on an allowed weekday. Each activity is clipped to the query window, and its hours are added to
 * every group of the requested type it carries. The totals are kept by group key, then filtered by
 * text, ranked by hours and paged.
 */
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Reporting.CommonQueries;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroups;

/// <summary>
/// Sums the time of the activities per group (each tag of a tag combination gets the whole time).
/// </summary>
public class TopGroupsReports(IActivityReader activityReader)
{
    public async Task<GetTopGroupsResult> GetAsync(GetTopGroupsQuery query, CancellationToken cancellationToken)
    {
        // Keyed by group key; the first ReportGroup seen for a key is kept as the one reported for
        // it.
        var totals = new Dictionary<string, (ReportGroup Group, double Hours)>();
        var activities = activityReader.GetAsync(new GetActivitiesQuery.General(query.ReportQuery.TimelineKeys) { From = query.From, To = query.To }, cancellationToken);
        await foreach (var activity in activities.ConfigureAwait(false))
        {
            // Only the start time's weekday is checked, so an activity crossing midnight counts
            // wholly toward the day it started.
            if (!query.DaysOfWeek.Contains(activity.StartTime.DateTime.DayOfWeek))
                continue;
            // Clips the activity to the window: an activity from 09:30 to 11:00 with From at 10:00
            // counts as 1 hour.
            var start = query.From is { } from && from > activity.StartTime ? from : activity.StartTime;
            var end = query.To is { } to && to < activity.EndTime ? to : activity.EndTime;
            // An activity lying wholly outside the window gives a negative span, which is counted
            // as zero.
            var hours = Math.Max(0, (end.DateTime - start.DateTime).TotalHours);
            // A group list's groups take precedence over the single group, and an activity with
            // neither adds nothing.
            foreach (var group in activity.GroupList?.Groups ?? (activity.Group == null ? [] : [activity.Group]))
                if (group.ReportGroupType == query.ReportQuery.GroupType)
                    totals[group.Key] = (totals.GetValueOrDefault(group.Key, (group, 0)).Group, totals.GetValueOrDefault(group.Key).Hours + hours);
        }
        // The filter matches the key or the name without regard to case; a null Skip means no
        // skipping.
        return new GetTopGroupsResult(totals.Values
            .Where(a => query.Filter == null || a.Group.Key.Contains(query.Filter, StringComparison.OrdinalIgnoreCase) || a.Group.Name?.Contains(query.Filter, StringComparison.OrdinalIgnoreCase) == true)
            .OrderByDescending(a => a.Hours).Skip(query.Skip ?? 0).Take(query.Top)
            .Select(a => new GroupReportResult(a.Group.Key, a.Group.Name, a.Group.ReportGroupType, a.Group.Icon16, a.Group.Color, a.Hours)).ToArray());
    }
}
