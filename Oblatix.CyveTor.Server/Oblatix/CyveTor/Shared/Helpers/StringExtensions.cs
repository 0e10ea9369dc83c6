/*
 * String helpers for ordinal case-insensitive equality, null-or-empty tests, invariant integer
 * parsing, and changing the case of the first letter.
 */
namespace Oblatix.CyveTor.Shared.Helpers;

public static class StringExtensions
{
    public static bool EqualsIgnoringCase(this string? value, string? other)
        => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

    public static bool IsNullOrEmpty(this string? value) => string.IsNullOrEmpty(value);

    /// <summary>
    /// Throws on null, non-numeric or out-of-range text. The current culture never changes the
    /// result.
    /// </summary>
    public static int AsInt32(this string value) => int.Parse(value, System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// The text with its first letter lower-cased, "RelatedActivityId" as "relatedActivityId".
    /// </summary>
    public static string ToCamelCase(this string value) => value.Length == 0 ? value : char.ToLowerInvariant(value[0]) + value[1..];

    /// <summary>
    /// Only the first character changes: "relatedActivityId" gives "RelatedActivityId".
    /// </summary>
    public static string ToPascalCase(this string value) => value.Length == 0 ? value : char.ToUpperInvariant(value[0]) + value[1..];
}
