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
    public static string GetColor<T>(this string? color, IEnumerable<T> items, Func<T, string?> getColor, Func<T, bool> skipColor)
        => color ?? items.Where(a => !skipColor(a)).Select(getColor).FirstOrDefault(a => a != null) ?? DefaultColor;

    /// <summary>
    /// The tags of a tag combination ("a, b, A" gives "a", "b"): trimmed, the first casing of each.
    /// </summary>
    public static string[] GetAllSingleTagsInSingleCasingFromTagCombination(this string? tagCombination)
        => (tagCombination ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();

    /// <summary>
    /// The tags that name work, the labels (<see cref="Labels.TagLabels"/>) left out.
    /// </summary>
    public static IEnumerable<string> GetDisplayNameWithoutLabels(this IEnumerable<string> tags)
        => tags.Where(a => !a.Equals(Labels.TagLabels.Billable, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Whether the tag combination holds the billable label.
    /// </summary>
    public static bool IsBillable(this string? tagCombination)
        => tagCombination.GetAllSingleTagsInSingleCasingFromTagCombination().Contains(Labels.TagLabels.Billable, StringComparer.OrdinalIgnoreCase);
}
