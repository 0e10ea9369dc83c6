using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.WorkFreeDays;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;

/// <summary>
/// A leave on one of its work days.
/// </summary>
public sealed record LeavesByDate(DateOnly Date, LeaveType Type, string DisplayName)
{
    /// <summary>
    /// The leave's work days inside the range.
    /// </summary>
    public static IEnumerable<LeavesByDate> CreateFromResult(LeaveWithUser leave, RangeService rangeService, DateOnly from, DateOnly to,
        IReadOnlyDictionary<DateOnly, WorkDayWithName> workFreeDays, IReadOnlyDictionary<DateOnly, WorkDayWithName> additionalWorkDays)
        => rangeService.GetWorkDays(leave.From > from ? leave.From : from, leave.To < to ? leave.To : to)
            .Select(a => new LeavesByDate(a, leave.LeaveType, leave.User.DisplayName));
}
