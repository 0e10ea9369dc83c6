using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Tags.Validation;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.AddTagDialog;

namespace Oblatix.CyveTor.Server.ServerTagging;

/// <summary>
/// The add-tag dialog's suggestions from a tag timeline's activities.
/// </summary>
public class RecentTagsReader(ITimelineService timelineService, IActivityReader activityReader)
{
    private const int MaxRecentTags = 100;

    /// <summary>
    /// The timeline's tag combinations by latest use, each with the notes of its latest activity, the
    /// unapproved left out; the approved combinations; the external sources' tags as given.
    /// </summary>
    public async Task<GetTagsResponse> GetAsync(string publishKey, ApprovedTagsContainer approvedTagsContainer, RecentTag[] externalSourceTags,
        CancellationToken cancellationToken)
    {
        var timelineKeys = (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => a.PublishKey == publishKey).Select(a => a.TimelineKey).ToArray();
        var activities = await activityReader.GetAsync(new GetActivitiesQuery.General(timelineKeys), cancellationToken)
            .ToArrayAsync(cancellationToken).ConfigureAwait(false);
        var recentTags = activities.Where(a => a.GroupList != null).OrderByDescending(a => a.StartTime)
            .Select(a => RecentTag.Create(a.GroupList!.Groups.Select(g => g.Name ?? g.Key).ToArray(), a.Notes))
            .DistinctBy(a => string.Join(",", a.Tags).ToLowerInvariant())
            .Where(a => approvedTagsContainer.IsApproved(a.Tags)).Take(MaxRecentTags).ToArray();
        return new GetTagsResponse(recentTags, approvedTagsContainer.TagCombinations.Select(a => RecentTag.Create(a, null)).ToArray(), externalSourceTags);
    }
}
