/*
 * Yields per-day summaries of tagged time for the Jira sync. Only timelines with the
 * "CyveTor/Tags" schema belonging to the query's users are read. An activity counts if it starts
 * at or after From and carries every starting tag, matched without case. Activities are grouped by
 * user, start date, tag-combination key and notes, and each group becomes one summary with the
 * Jira user id, the issue key and the summed duration.
 */
using CyveTor.Server.Plugins.Jira.DataAccess;
using CyveTor.Server.Plugins.Jira.Settings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;

namespace CyveTor.Server.Plugins.Jira.Sync.TagDaySummaries;

/// <summary>
/// Reads the users' tag timelines and sums, per day, the time of the activities tagged with the
/// Jira starting tags, by tags and notes; the issue is the tag that starts with an issue key.
/// </summary>
public class TagDaySummaryReader(ITimelineService timelineService, IActivityReader activityReader, GlobalAppSettings appSettings)
{
    public async IAsyncEnumerable<TagDaySummary> GetAsync(TagDaySummaryQuery query, Dictionary<int, string> jiraUserIdsByUserId,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Falls back to the default starting tag when there are no Jira settings or no starting
        // tags.
        var startingTags = appSettings.GetSnapshot().GetJiraSettings()?.StartingTags ?? [JiraTagCombinationsUpdater.DefaultStartingTag];
        var timelineKeys = (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => query.UserIds.Contains(a.UserId) && a.Schema?.Type.Name == "CyveTor/Tags").Select(a => a.TimelineKey).ToArray();
        var from = new DateTimeSeconds(query.From.ToDateTime());
        var activities = await activityReader.GetAsync(new GetActivitiesQuery.General(timelineKeys) { From = from, To = new DateTimeSeconds(query.To.ToDateTime()) }, cancellationToken)
            .Where(a => a.StartTime >= from && a.GroupList is not null
                        && startingTags.All(tag => a.GroupList.Groups.Any(g => g.Key.Equals(tag, StringComparison.OrdinalIgnoreCase))))
            .ToArrayAsync(cancellationToken).ConfigureAwait(false);
        // Same user, day, tags and notes merge into one summary; differing notes give separate
        // summaries.
        foreach (var day in activities.GroupBy(a => (a.Timeline.UserId, Date: a.StartTime.DateTime.ToDateOnly(), a.GroupList!.Key, a.Notes)))
        {
            // The issue key comes from the first tag in the first activity that yields one, and is
            // null when no tag does.
            var issueKey = day.First().GroupList!.Groups.Select(g => JiraTagCombinationsUpdater.GetIssueKey(g.Key)).FirstOrDefault(a => a != null);
            // Ticks are summed, so 30 and 45 minutes give 75.
            var duration = TimeSpan.FromTicks(day.Sum(a => (a.EndTime.DateTime - a.StartTime.DateTime).Ticks));
            // A query user missing from jiraUserIdsByUserId makes the indexer throw
            // KeyNotFoundException.
            yield return new TagDaySummary(day.Key.UserId, jiraUserIdsByUserId[day.Key.UserId], day.Key.Date, day.Key.Key, issueKey, day.Key.Notes, (TimeSpanMinutes)duration);
        }
    }
}
