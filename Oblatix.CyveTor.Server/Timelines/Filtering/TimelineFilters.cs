using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Timelines.Filtering;

public static class TimelineFilters
{
    /// <summary>
    /// The filter that passes no timeline; readers skip their work for it.
    /// </summary>
    public static readonly Func<Timeline, bool> NoTimelines = _ => false;
}
