namespace Oblatix.CyveTor.Shared.Helpers;

public static class StringExtensions
{
    public static bool EqualsIgnoringCase(this string? value, string? other)
        => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

    public static bool IsNullOrEmpty(this string? value) => string.IsNullOrEmpty(value);
}
