/*
 * Reads and writes the per-user work time list under the key workTime.customWorkTime, and adds a
 * helper for removing several items from a list.
 */
namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// A user's own work time, in place of the global one.
/// </summary>
public sealed record CustomWorkTime(int UserId);

public static class WorkTimeSettingsExtensions
{
    /// <summary>
    /// A missing or null entry gives a new empty list, never null.
    /// </summary>
    public static List<CustomWorkTime> GetWorkTimeCustomWorkTime(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<List<CustomWorkTime>>("workTime.customWorkTime") ?? [];

    public static void SetWorkTimeCustomWorkTime(this IGlobalAppSettingsUpdater updater, List<CustomWorkTime> customWorkTime)
        => updater.Update("workTime.customWorkTime", customWorkTime);

    public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
    {
        // Removes only the first equal occurrence of each item. For CustomWorkTime, records are
        // equal when their UserId is equal.
        foreach (var item in items) list.Remove(item);
    }
}
