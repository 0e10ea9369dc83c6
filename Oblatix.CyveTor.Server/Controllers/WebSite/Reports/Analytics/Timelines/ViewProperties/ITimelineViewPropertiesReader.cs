/*
 * Reads the view properties of an environment and of a timeline, both by the same kind of key.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines.ViewProperties;

public interface ITimelineViewPropertiesReader
{
    EnvironmentViewProperties GetEnvironmentViewProperties(TimelineViewPropertiesKey key);

    TimelineViewProperties GetTimelineViewProperties(TimelineViewPropertiesKey key);
}
