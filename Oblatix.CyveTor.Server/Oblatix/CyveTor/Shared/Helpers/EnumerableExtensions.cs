/*
 * Small sequence helpers: drop nulls, test for null or empty, split into arrays of a given size,
 * and run an action per item.
 */
namespace Oblatix.CyveTor.Shared.Helpers;

public static class EnumerableExtensions
{
    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> source) where T : class
        => source.Where(item => item is not null)!;

    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? source) => source is null || !source.Any();

    /// <summary>
    /// Chunk throws for a size below 1, and the last batch may be shorter.
    /// </summary>
    public static IEnumerable<T[]> Batch<T>(this IEnumerable<T> source, int size) => source.Chunk(size);

    public static void Each<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source)
            action(item);
    }
}
