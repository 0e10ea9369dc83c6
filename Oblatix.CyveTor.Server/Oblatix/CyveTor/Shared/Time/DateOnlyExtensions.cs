namespace Oblatix.CyveTor.Shared.Time;

public static class DateOnlyExtensions
{
    /// <summary>
    /// Every date from this one to the last, both included.
    /// </summary>
    public static IEnumerable<DateOnly> Through(this DateOnly from, DateOnly to)
    {
        for (var date = from; date <= to; date = date.AddDays(1))
            yield return date;
    }

    public static bool IsWeekend(this DateOnly date) => date.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday;

    /// <summary>
    /// The day's start, of no kind (taken as local time where a kind is needed).
    /// </summary>
    public static DateTime ToDateTime(this DateOnly date) => date.ToDateTime(TimeOnly.MinValue);

    public static DateOnly MonthStart(this DateOnly date) => new(date.Year, date.Month, 1);

    public static DateOnly MonthEnd(this DateOnly date) => date.MonthStart().AddMonths(1).AddDays(-1);

    public static DateOnly WeekStart(this DateOnly date, DayOfWeek firstDayOfWeek) => date.AddDays(-(((int)date.DayOfWeek - (int)firstDayOfWeek + 7) % 7));

    public static DateOnly WeekEnd(this DateOnly date, DayOfWeek firstDayOfWeek) => date.WeekStart(firstDayOfWeek).AddDays(6);
}
