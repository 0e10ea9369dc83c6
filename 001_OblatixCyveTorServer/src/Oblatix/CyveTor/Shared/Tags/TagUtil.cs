namespace Oblatix.CyveTor.Shared.Tags;

public static class TagUtil
{
    public const string DefaultColor = "808080";

    /// <summary>
    /// A tag combination's name: its tags joined by ", ".
    /// </summary>
    public static string GetDisplayName(IEnumerable<string> tags) => string.Join(", ", tags);

    public static string GetTagCombinationDisplayName(string tagCombination)
        => GetDisplayName(tagCombination.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));

    /// <summary>
    /// The key a tag combination's name is matched by: its tags trimmed, empty ones left out.
    /// </summary>
    public static string GetTagCombinationDisplayKeyFromName(string name) => GetTagCombinationDisplayName(name);

    /// <summary>
    /// The colour given, else the first colour of the items that don't skip theirs, else grey.
    /// </summary>
    public static string GetColor<T>(string? color, IEnumerable<T> items, Func<T, string?> getColor, Func<T, bool> skipColor)
        => color ?? items.Where(a => !skipColor(a)).Select(getColor).FirstOrDefault(a => a != null) ?? DefaultColor;
}
