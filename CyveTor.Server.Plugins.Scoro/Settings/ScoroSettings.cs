namespace CyveTor.Server.Plugins.Scoro.Settings;

/// <summary>
/// Which tasks are offered as tags: open ones, and completed ones within ResolvedWithinDays when
/// set; the starting tags go before each task's name.
/// </summary>
public record ScoroSettings(int? ResolvedWithinDays, string[]? StartingTags)
{
    public static readonly string[] DefaultStartingTags = ["Scoro"];
}
