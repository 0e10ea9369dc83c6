namespace CyveTor.Server.Plugins.Scoro.Settings;

/// <summary>
/// The settings form as sent: the starting tags comma-separated.
/// </summary>
public record SettingsForm(int? ResolvedWithinDays, string? StartingTags);
