namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

/// <summary>
/// A worklog of an issue; Started is the clock time in the time zone Jira gave it in.
/// </summary>
public record Worklog(int? Id, string IssueKey, WorklogAuthor? Author, string? Comment, DateTime Started, int TimeSpentSeconds, bool CanUpdate = false);
