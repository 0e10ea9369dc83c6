namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;

/// <summary>
/// One tag combination with its uses, hours and last use.
/// </summary>
public record TagEditorTagCombination(TagEditorTagCombinationsTag Tag, string LastUsed, int Count, double Hours, string? CommonId);
