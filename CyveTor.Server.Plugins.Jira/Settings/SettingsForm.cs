namespace CyveTor.Server.Plugins.Jira.Settings;

/// <summary>
/// The settings form sent; the starting tags comma-separated.
/// </summary>
public record SettingsForm(string? StartingTags, bool ShowResolved, int? ResolvedWithinDays, bool Assigned, bool SyncToJira);
