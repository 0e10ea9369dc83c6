/*
 * Sums the time of activities per server user, FreshBooks tag and the day each activity starts on,
 * then turns each sum into a summary with the FreshBooks user id and the project and service ids
 * parsed from the tag. Only the timelines of users in the dictionary are read. Every parseable tag
 * on an activity gets the activity's full duration, so an activity with two such tags counts under
 * both.
 */
using CyveTor.Server.Plugins.FreshBooks.Constants;
using CyveTor.Server.Plugins.FreshBooks.DataAccess.Models;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;

namespace CyveTor.Server.Plugins.FreshBooks.Sync.TagDaySummaries;

/// <summary>
/// Reads the time the users tagged with FreshBooks tags in their timelines, summed by user, tag and
/// the day each activity starts on.
/// </summary>
public class TagDaySummaryReader(ITimelineService timelineService, IActivityReader activityReader)
{
    public async Task<TagDaySummary[]> GetAsync(IReadOnlyDictionary<int, FreshBooksReportUser> freshBooksUsersByServerUserId, DateOnly from, DateOnly to,
        CancellationToken cancellationToken)
    {
        // Only users in the dictionary are kept here, which is why the dictionary lookup that
        // builds the summaries never misses.
        var timelineKeys = (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => freshBooksUsersByServerUserId.ContainsKey(a.UserId)).Select(a => a.TimelineKey).ToArray();
        // To is midnight after the last day, so that whole day is read: from 6 May and to 7 May
        // read from 6 May 00:00 up to 8 May 00:00.
        var query = new GetActivitiesQuery.General(timelineKeys)
        {
            From = new DateTimeSeconds(from.ToDateTime(TimeOnly.MinValue)), To = new DateTimeSeconds(to.AddDays(1).ToDateTime(TimeOnly.MinValue))
        };
        var durations = new Dictionary<(int UserId, string Tag, DateOnly Date), TimeSpan>();
        await foreach (var activity in activityReader.GetAsync(query, cancellationToken).ConfigureAwait(false))
        foreach (var tag in activity.GroupList?.Groups.Select(a => a.Key) ?? [])
        {
            var key = (activity.Timeline.UserId, tag, Date: DateOnly.FromDateTime(activity.StartTime.DateTime));
            // An activity the reader returns that starts before from is skipped, so nothing is
            // summed on a day before the range.
            if (key.Date >= from && FreshBooksTagFormatter.TryParseTag(tag, out _, out _))
                durations[key] = durations.GetValueOrDefault(key) + (activity.EndTime.DateTime - activity.StartTime.DateTime);
        }

        return durations.Select(a =>
            {
                // This parse succeeded when the key was added, so projectId and serviceId are
                // always set here.
                FreshBooksTagFormatter.TryParseTag(a.Key.Tag, out var projectId, out var serviceId);
                return new TagDaySummary(freshBooksUsersByServerUserId[a.Key.UserId].UserId, a.Key.Tag, projectId, serviceId, a.Key.Date, (TimeSpanMinutes)a.Value);
            })
            .Where(a => a.Duration > TimeSpanMinutes.Zero).ToArray();
    }
}
