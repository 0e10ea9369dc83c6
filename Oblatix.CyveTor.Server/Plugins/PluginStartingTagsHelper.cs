/*
 * Turns a comma-separated list into trimmed, non-empty entries, so " a, b,,c " gives ["a", "b",
 * "c"]. SplitStringOrNull returns null instead for null input or input that is empty after
 * trimming.
 */
using Oblatix.CyveTor.Shared.Helpers;

namespace Oblatix.CyveTor.Server.Plugins;

public static class PluginStartingTagsHelper
{
    public static string[]? SplitStringOrNull(string input)
    {
        if (input == null || input.Trim().IsNullOrEmpty())
            return null;

        return SplitString(input);
    }

    public static string[] SplitString(string input)
    {
        return input.Trim().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToArray();
    }
}
