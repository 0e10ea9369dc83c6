/*
 * Guards that throw InvalidOperationException. One fires on a null reference and names the value
 * or its type; the other fires when two values differ under the default comparer.
 */
namespace Oblatix.CyveTor.Shared;

public static class AssertionExtensions
{
    public static T MustNotBeNull<T>(this T? value, string? name = null) where T : class
        => value ?? throw new InvalidOperationException($"{name ?? typeof(T).Name} must not be null.");

    public static void MustBe<T>(this T value, T expected)
    {
        if (!EqualityComparer<T>.Default.Equals(value, expected))
            throw new InvalidOperationException($"{value} must be {expected}.");
    }
}
