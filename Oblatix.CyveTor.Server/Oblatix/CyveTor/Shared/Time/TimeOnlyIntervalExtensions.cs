using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Intervals;

namespace Oblatix.CyveTor.Shared.Time;

public static class TimeOnlyIntervalExtensions
{
    /// <summary>
    /// The intervals (ordered, not overlapping) cut at the shifted days' starts, by shifted day;
    /// pieces of no length are left out.
    /// </summary>
    public static IEnumerable<KeyValuePair<DateOnly, TimeOnlyInterval[]>> GetTimeIntervalsByShiftedDay(this IEnumerable<Interval<DateTimeSeconds>> intervals, DayStartShift dayStartShift)
    {
        var pieces = new List<(DateOnly Date, TimeOnlyInterval Interval)>();
        foreach (var interval in intervals)
        {
            for (var start = interval.Start; start < interval.End;)
            {
                var date = start.ShiftedStartDate(dayStartShift);
                var dayEnd = date.EndDateTime(dayStartShift);
                var end = dayEnd < interval.End ? dayEnd : interval.End;
                pieces.Add((date, new TimeOnlyInterval(TimeOnlySeconds.FromDateTime(start), TimeOnlySeconds.FromDateTime(end))));
                start = end;
            }
        }
        return pieces.GroupBy(a => a.Date, a => a.Interval).Select(a => KeyValuePair.Create(a.Key, a.ToArray()));
    }

    /// <summary>
    /// The parts of these intervals that none of the others covers.
    /// </summary>
    public static IEnumerable<TimeOnlyInterval> SubtractIntervals(this IEnumerable<TimeOnlyInterval> intervals, TimeOnlyInterval[] others, DayStartShift dayStartShift)
    {
        var othersShifted = others.Select(a => a.ToShifted(dayStartShift)).OrderBy(a => a.Start).ToArray();
        foreach (var interval in intervals)
        {
            var (start, end) = interval.ToShifted(dayStartShift);
            foreach (var other in othersShifted.Where(a => a.End > start && a.Start < end))
            {
                if (TimeOnlyInterval.FromShifted(start, other.Start, dayStartShift) is { } before)
                    yield return before;
                start = Math.Max(start, other.End);
            }
            if (TimeOnlyInterval.FromShifted(start, end, dayStartShift) is { } rest)
                yield return rest;
        }
    }

    /// <summary>
    /// The average of the start times, counted from the shifted day's start; null without any.
    /// </summary>
    public static TimeOnlySeconds? AverageStartTime<T>(this IEnumerable<T> source, Func<T, TimeOnlySeconds?> selector, DayStartShift dayStartShift)
        => Average(source, selector, dayStartShift, false);

    public static TimeOnlySeconds AverageStartTime<T>(this IEnumerable<T> source, Func<T, TimeOnlySeconds> selector, DayStartShift dayStartShift)
        => Average(source, a => selector(a), dayStartShift, false)!.Value;

    /// <summary>
    /// The average of the end times, counted from the shifted day's start (an end at the day's
    /// start is its end); null without any.
    /// </summary>
    public static TimeOnlySeconds? AverageEndTime<T>(this IEnumerable<T> source, Func<T, TimeOnlySeconds?> selector, DayStartShift dayStartShift)
        => Average(source, selector, dayStartShift, true);

    public static TimeOnlySeconds AverageEndTime<T>(this IEnumerable<T> source, Func<T, TimeOnlySeconds> selector, DayStartShift dayStartShift)
        => Average(source, a => selector(a), dayStartShift, true)!.Value;

    private static TimeOnlySeconds? Average<T>(IEnumerable<T> source, Func<T, TimeOnlySeconds?> selector, DayStartShift dayStartShift, bool end)
    {
        var shifted = source.Select(selector).Where(a => a != null)
            .Select(a => new TimeOnlyInterval(a!.Value, a.Value).ToShifted(dayStartShift))
            .Select(a => end ? a.End : a.Start).ToArray();
        return shifted.Length == 0 ? null : new TimeOnlySeconds(((int)shifted.Average() + dayStartShift.Hours * 3600) % TimeOnlySeconds.SecondsInDay);
    }
}
