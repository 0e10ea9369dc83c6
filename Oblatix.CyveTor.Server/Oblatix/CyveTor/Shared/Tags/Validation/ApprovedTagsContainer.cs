namespace Oblatix.CyveTor.Shared.Tags.Validation;

/// <summary>
/// The tag combinations a user may use; without any, every combination is approved.
/// </summary>
public class ApprovedTagsContainer(string[][] tagCombinations)
{
    public string[][] TagCombinations { get; } = tagCombinations;

    /// <summary>
    /// Whether the tags are those of an approved combination, in any order and casing.
    /// </summary>
    public bool IsApproved(string[] tags)
        => TagCombinations.Length == 0 || TagCombinations.Any(a => a.Length == tags.Length && !a.Except(tags, StringComparer.OrdinalIgnoreCase).Any());
}
