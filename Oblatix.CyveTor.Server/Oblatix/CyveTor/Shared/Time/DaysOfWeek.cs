/*
 * The set of all seven weekdays, for filters that allow every day.
 */
namespace Oblatix.CyveTor.Shared.Time;

public static class DaysOfWeek
{
    public static readonly IReadOnlySet<DayOfWeek> All = Enum.GetValues<DayOfWeek>().ToHashSet();
}
