namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines.ViewProperties;

/// <summary>
/// Every environment is shown by its device's name in name order; timelines are ordered by type:
/// tags first, then applications, documents, computer usage, productivity and categories.
/// </summary>
public class TimelineViewPropertiesReader : ITimelineViewPropertiesReader
{
    private static readonly string[] TimelineTypeOrder =
        ["CyveTor/Tags", "CyveTor/AutoTags", "CyveTor/Applications", "CyveTor/Documents", "CyveTor/ComputerUsage", "CyveTor/Productivity", "CyveTor/Categories"];

    public EnvironmentViewProperties GetEnvironmentViewProperties(TimelineViewPropertiesKey key) => new(null, null, null);

    public TimelineViewProperties GetTimelineViewProperties(TimelineViewPropertiesKey key)
        => new(Array.IndexOf(TimelineTypeOrder, key.TimelineType) is var index and >= 0 ? index : null);
}
