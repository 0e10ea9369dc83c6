using System.Text.RegularExpressions;

namespace CyveTor.Server.Plugins.FreshBooks.Constants;

/// <summary>
/// A FreshBooks tag ends with the ids it stands for: "Website [#12]" for a project, "Design [#12;3]"
/// for a service of a project; the sync reads them back from the tags of tracked time.
/// </summary>
public static partial class FreshBooksTagFormatter
{
    public static string FormatTag(int projectId, string title) => $"{title} [#{projectId}]";

    public static string FormatTag(int projectId, int serviceId, string name) => $"{name} [#{projectId};{serviceId}]";

    public static bool TryParseTag(string tag, out int projectId, out int? serviceId)
    {
        var match = TagIds().Match(tag);
        projectId = match.Success ? int.Parse(match.Groups[1].Value) : 0;
        serviceId = match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : null;
        return match.Success;
    }

    [GeneratedRegex(@"\[#(\d+)(?:;(\d+))?\]$")]
    private static partial Regex TagIds();
}
