using Oblatix.CyveTor.Shared.Tags;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.AddTagDialog;

/// <summary>
/// A tag combination offered in the add-tag dialog, with its notes.
/// </summary>
public record RecentTag(string[] Tags, string? Notes)
{
    /// <summary>
    /// The tags trimmed, each once.
    /// </summary>
    public static RecentTag Create(string[] tags, string? notes) => new(string.Join(",", tags).GetAllSingleTagsInSingleCasingFromTagCombination(), notes);
}
