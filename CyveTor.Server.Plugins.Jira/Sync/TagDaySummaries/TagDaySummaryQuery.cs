namespace CyveTor.Server.Plugins.Jira.Sync.TagDaySummaries;

/// <summary>
/// The users' tagged time from From up to To (not included).
/// </summary>
public record TagDaySummaryQuery(int[] UserIds, DateOnly From, DateOnly To);
