namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines.ViewProperties;

/// <summary>
/// A kind of timeline of an environment, as the pages show it.
/// </summary>
public sealed record TimelineViewPropertiesKey(string? EnvironmentId, string TimelineType);
