namespace CyveTor.Server.Plugins.Jira.Reporting.Database;

/// <summary>
/// A worklog change (seconds before and after; null where none) or an error, by Jira user and
/// CyveTor user; Issue is the issue key, or the tags when no issue was found.
/// </summary>
public record JiraSyncReportItem(string JiraUser, string CyveTorUser, string Issue, DateOnly Date, int? OldTimeSpentSeconds, int? NewTimeSpentSeconds,
    string? Exception, DateTime SyncUtcTime);
