namespace Oblatix.CyveTor.Shared.Tagging;

/// <summary>
/// A tag combination (group list) to be renamed: its new tags, joined by ", ".
/// </summary>
public sealed record TagListNewName(int GroupListId, string NewName);
