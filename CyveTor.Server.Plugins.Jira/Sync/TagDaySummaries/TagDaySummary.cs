using Oblatix.CyveTor.Shared.Time;

namespace CyveTor.Server.Plugins.Jira.Sync.TagDaySummaries;

/// <summary>
/// A user's time of one day under one combination of tags that holds the Jira starting tags, with
/// the notes; JiraIssueKey null when no tag names an issue.
/// </summary>
public record TagDaySummary(int UserId, string JiraUserId, DateOnly Date, string Tag, string? JiraIssueKey, string? Notes, TimeSpanMinutes Duration);
