namespace CyveTor.Server.Plugins.Jira.Settings;

/// <summary>
/// Which issues are offered as tags, after which starting tags (null: "Jira"), and whether tagged
/// time is synced to worklogs.
/// </summary>
public record JiraSettings(string[]? StartingTags, bool ShowResolved, int? ResolvedWithinDays, bool AssignedOnly, bool SyncToJira);
