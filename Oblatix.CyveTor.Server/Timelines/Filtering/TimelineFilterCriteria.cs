namespace Oblatix.CyveTor.Server.Timelines.Filtering;

/// <summary>
/// The timelines a page asks for: of a team's members and of some users; null for no limit.
/// </summary>
public sealed record TimelineFilterCriteria(int? TeamId, int[]? UserIds);
