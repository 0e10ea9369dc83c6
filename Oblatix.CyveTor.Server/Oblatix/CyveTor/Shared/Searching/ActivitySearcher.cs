using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;

namespace Oblatix.CyveTor.Shared.Searching;

/// <summary>
/// Finds the activities of timelines in a range whose name, group, tags or notes hold the filter
/// text, in any case; an empty filter finds all.
/// </summary>
public class ActivitySearcher(IActivityReader activityReader)
{
    public IAsyncEnumerable<ActivityReportActivity> SearchAsync(ActivitySearcherQuery query, CancellationToken cancellationToken)
        => activityReader.GetAsync(new GetActivitiesQuery.General(query.TimelineKeys) { From = query.From, To = query.To }, cancellationToken)
            .Where(a => string.IsNullOrWhiteSpace(query.Filter) || GetTexts(a).Any(text => text?.Contains(query.Filter.Trim(), StringComparison.OrdinalIgnoreCase) == true));

    private static IEnumerable<string?> GetTexts(ActivityReportActivity activity)
        => new[] { activity.Name, activity.Group?.Name, activity.Notes }.Concat(activity.GroupList?.Groups.Select(a => a.Name) ?? []);
}
