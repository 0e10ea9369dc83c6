namespace CyveTor.Server.Plugins.Jira.Sync.Update;

/// <summary>
/// Identifies a saved worklog by date, worklog id and CyveTor user.
/// </summary>
public record JiraWorklogSave(DateOnly Date, int WorklogId, int CyveTorUserId);
