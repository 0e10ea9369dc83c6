using Oblatix.CyveTor.Shared.AutoTags;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Reporting.Activities;

/// <summary>
/// Reads the activities of a timeline an auto-tag timeline depends on, through the activity reader,
/// which caches each timeline's range until the timeline changes; so the cache id is not needed.
/// </summary>
public class AutoTagDependedTimelineActivityReader(IActivityReader activityReader)
{
    public IAsyncEnumerable<IAutoTagSourceActivity> GetActivitiesAsync(Timeline timeline, DateTimeSeconds fromTime, DateTimeSeconds toTime, string? cacheId,
        CancellationToken cancellationToken)
        => activityReader.GetAsync(new GetActivitiesQuery.General([timeline.TimelineKey]) { From = fromTime, To = toTime }, cancellationToken);
}
