namespace Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;

/// <summary>
/// A plug-in's tag combinations; the starting tags go before the tags of each combination offered.
/// The ETag tells the plug-in whether the combinations changed since.
/// </summary>
public record StoredTagCombinations(IReadOnlyList<StoredTagCombination> TagCombinations, string[]? StartingTags, string ETag);
