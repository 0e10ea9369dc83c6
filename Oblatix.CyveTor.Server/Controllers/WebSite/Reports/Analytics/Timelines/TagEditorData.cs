namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;

/// <summary>
/// A user's tag combinations and single tags as the tag editor lists them.
/// </summary>
public record TagEditorData(TagEditorTagCombination[] TagCombinations, TagEditorTag[] Tags);
