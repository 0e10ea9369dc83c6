namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines.ViewProperties;

/// <summary>
/// A timeline's place among its environment's timelines; null for no place of its own.
/// </summary>
public sealed record TimelineViewProperties(int? DisplayOrder);
