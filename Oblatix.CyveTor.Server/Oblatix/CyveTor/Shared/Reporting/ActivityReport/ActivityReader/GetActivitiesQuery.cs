using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;

/// <summary>
/// Which activities an <see cref="IActivityReader"/> reads.
/// </summary>
public abstract record GetActivitiesQuery
{
    /// <summary>
    /// The activities of the timelines that overlap the range; without a range all of them.
    /// </summary>
    public sealed record General(string[] TimelineKeys) : GetActivitiesQuery
    {
        public DateTimeSeconds? From { get; init; }

        public DateTimeSeconds? To { get; init; }
    }
}
