using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Overtime;

/// <summary>
/// One day of a group's overtime: average start and end, and the summed times.
/// </summary>
public sealed record OvertimeDetails(DateTime Date, DayWorkTypeInfoModel DayType, TimeSpan? StartTime, TimeSpan? EndTime,
    TimeSpanSeconds WorkTime, TimeSpanSeconds ExpectedWorkTime, TimeSpanSeconds Overtime, LeaveType? LeaveType)
{
    /// <summary>
    /// Every date of the range on the days of week (all for null) of the one group given; start
    /// and end are averaged over a midnight day start.
    /// </summary>
    public static OvertimeDetails[] CreateFromResult(RangeService rangeService, DayOfWeek[]? daysOfWeek,
        IReadOnlyDictionary<DateOnly, WorkDayWithName> workFreeDays, IReadOnlyDictionary<DateOnly, WorkDayWithName> additionalWorkDays,
        Dictionary<DayWorkSummaryGroup, Dictionary<DateOnly, GroupDayWorkSummary[]>> groupedDayWorkSummaries,
        DateOnly from, DateOnly to, DateOnly today, bool isTodayFirstInRange, bool includeLeaveType)
    {
        var days = groupedDayWorkSummaries.Single().Value;
        return from.Through(to)
            .Where(a => daysOfWeek == null || daysOfWeek.Contains(a.DayOfWeek))
            .Select(a =>
            {
                var summaries = days.GetValueOrDefault(a) ?? [];
                return new OvertimeDetails(a.ToDateTime(), DayWorkTypeInfoModel.Create(a, workFreeDays, additionalWorkDays, a.IsWeekend()),
                    (TimeSpan?)summaries.AverageStartTime(c => c.DayInterval?.Start, default)?.ToTimeSpanSeconds(),
                    (TimeSpan?)summaries.AverageEndTime(c => c.DayInterval?.End, default)?.ToTimeSpanSeconds(),
                    summaries.Sum(c => c.WorkTime), summaries.Sum(c => c.ExpectedWorkTime), summaries.Sum(c => c.Overtime),
                    includeLeaveType ? summaries.Select(c => c.LeaveType).FirstOrDefault(c => c != null) : null);
            })
            .ToArray();
    }
}
