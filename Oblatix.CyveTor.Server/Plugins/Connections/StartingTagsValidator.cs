using System.Diagnostics.CodeAnalysis;

namespace Oblatix.CyveTor.Server.Plugins.Connections;

/// <summary>
/// Checks the starting tags a plug-in's settings put before its tag combinations.
/// </summary>
public class StartingTagsValidator
{
    /// <summary>
    /// At least one tag is needed, else the combinations of different plug-ins could not be told
    /// apart; <paramref name="errorTranslationKey"/> names the error.
    /// </summary>
    public bool Validate(string pluginId, string[]? startingTags, [NotNullWhen(false)] out string? errorTranslationKey)
    {
        errorTranslationKey = startingTags is not { Length: > 0 } ? "administration.plugins.startingTagsRequired" : null;
        return errorTranslationKey is null;
    }
}
