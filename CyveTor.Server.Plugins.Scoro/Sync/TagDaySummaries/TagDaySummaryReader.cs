/*
 * Reads activities from the timelines of users mapped to Scoro over a date range. It keeps only
 * activities tagged with every starting tag plus one more, and sums their durations per Scoro
 * user, tag and start day.
 */
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;

namespace CyveTor.Server.Plugins.Scoro.Sync.TagDaySummaries;

/// <summary>
/// Sums the users' tagged time per tag and day from their timelines: an activity counts when its
/// tags hold all the starting tags, under its first other tag, on the day it starts.
/// </summary>
public class TagDaySummaryReader(ITimelineService timelineService, IActivityReader activityReader)
{
    public async Task<TagDaySummary[]> GetAsync(IReadOnlyDictionary<int, int> scoroUserIdByUserId, string[] startingTags, DateOnly from, DateOnly to,
        CancellationToken cancellationToken)
    {
        // Only timelines whose owner has a Scoro id are read, so the lookup by OwnerId below
        // cannot miss.
        var timelineKeys = (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => scoroUserIdByUserId.ContainsKey(a.OwnerId)).Select(a => a.TimelineKey).ToArray();
        // To is midnight after the last day, so that whole day is included.
        var query = new GetActivitiesQuery.General(timelineKeys)
        {
            From = new DateTimeSeconds(from.ToDateTime(TimeOnly.MinValue)),
            To = new DateTimeSeconds(to.AddDays(1).ToDateTime(TimeOnly.MinValue))
        };
        var tagged = new List<(int ScoroUserId, string Tag, DateOnly Date, TimeSpan Duration)>();
        await foreach (var activity in activityReader.GetAsync(query, cancellationToken).ConfigureAwait(false))
        {
            // An activity without a group list has no tags, so it counts only when startingTags is
            // empty.
            var tags = activity.GroupList?.Groups.Select(a => a.Key).ToArray() ?? [];
            var date = DateOnly.FromDateTime(activity.StartTime.DateTime);
            // With starting tags [scoro], tags [scoro, A, B] count under A, while tags [scoro]
            // alone have no other tag and are skipped. Activities whose start day is before from
            // are dropped.
            if (date >= from && startingTags.All(tags.Contains) && tags.Except(startingTags).FirstOrDefault() is { } tag)
                tagged.Add((scoroUserIdByUserId[activity.Timeline.OwnerId], tag, date, activity.EndTime.DateTime - activity.StartTime.DateTime));
        }

        // Durations are summed as TimeSpan and converted to TimeSpanMinutes only once per group.
        return tagged.GroupBy(a => (a.ScoroUserId, a.Tag, a.Date))
            .Select(a => new TagDaySummary(a.Key.ScoroUserId, a.Key.Tag, a.Key.Date, (TimeSpanMinutes)a.Aggregate(TimeSpan.Zero, (sum, b) => sum + b.Duration)))
            .ToArray();
    }
}
