/*
 * Pairs two string arrays of tag combinations in a record whose properties can be set only at
 * creation or through with-expressions.
 */
namespace Oblatix.CyveTor.Server.TagCombinationLists;

public record AllowedTagListContent(string[] TagCombinations, string[] UnparsedTagCombinations)
{
    public string[] TagCombinations { get; init; } = TagCombinations;

    public string[] UnparsedTagCombinations { get; init; } = UnparsedTagCombinations;
}
