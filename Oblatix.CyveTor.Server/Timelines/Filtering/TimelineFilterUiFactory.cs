namespace Oblatix.CyveTor.Server.Timelines.Filtering;

public static class TimelineFilterUiFactory
{
    /// <summary>
    /// The criteria of a page's team and user ids; no or empty user ids mean every user.
    /// </summary>
    public static TimelineFilterCriteria CreateTimelineFilters(int? teamId, string[]? userIds)
        => new(teamId, userIds is { Length: > 0 } ? userIds.Select(int.Parse).ToArray() : null);
}
