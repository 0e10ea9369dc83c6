namespace Oblatix.CyveTor.Shared.AutoTags;

/// <summary>
/// A rule set: the time its rules match gets its tag combination (name) and notes.
/// </summary>
public sealed record AutoTag(string Id, string Name, string? Notes, AutoTagRule[] Rules);
