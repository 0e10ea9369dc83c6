using Oblatix.CyveTor.Shared.Tags;

namespace Oblatix.CyveTor.Client.Plugins.Tags.TagEditor;

public static class FindAndReplaceExtensions
{
    /// <summary>
    /// Each tag combination with the text found replaced, ignoring case, and its tags tidied; an
    /// empty find leaves the values as they are.
    /// </summary>
    public static IEnumerable<string> FindAndReplace(this IEnumerable<string> values, string find, string replace)
        => values.Select(a => find.Length == 0 ? a : TagUtil.GetTagCombinationDisplayKeyFromName(a.Replace(find, replace, StringComparison.OrdinalIgnoreCase)));
}
