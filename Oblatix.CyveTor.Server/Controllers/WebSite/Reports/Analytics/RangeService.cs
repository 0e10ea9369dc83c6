using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;

/// <summary>
/// The work-day calendar: Monday to Friday but the work-free days, and the additional work days.
/// </summary>
public class RangeService(IReadOnlyDictionary<DateOnly, WorkDayWithName> workFreeDays, IReadOnlyDictionary<DateOnly, WorkDayWithName> additionalWorkDays)
{
    /// <summary>
    /// The work days from one day to another, both included.
    /// </summary>
    public DateOnly[] GetWorkDays(DateOnly from, DateOnly to) => from.Through(to).Where(IsWorkDay).ToArray();

    public bool IsWorkDay(DateOnly day) => additionalWorkDays.ContainsKey(day) || !day.IsWeekend() && !workFreeDays.ContainsKey(day);

    /// <summary>
    /// Every day from one day to another, both included.
    /// </summary>
    public DateOnly[] GetAllDays(DateOnly from, DateOnly to) => from.Through(to).ToArray();

    /// <summary>
    /// Seconds from a start to an end time of day, across midnight when the end is earlier.
    /// </summary>
    public static int GetDuration(int startSeconds, int endSeconds) => (int)(new TimeOnlySeconds(endSeconds) - new TimeOnlySeconds(startSeconds));

    public static int? GetDuration(TimeSpan? start, TimeSpan? end)
        => start == null || end == null ? null : GetDuration((int)start.Value.TotalSeconds, (int)end.Value.TotalSeconds);
}
