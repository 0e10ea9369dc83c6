/*
 * Builds the attendance detail items for a date range: it forwards every input to
 * AttendanceDetailsItem.CreateFromResult and wraps the array that comes back.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;

/// <summary>
/// Attendance day by day.
/// </summary>
public sealed record AttendanceDetails(AttendanceDetailsItem[] Items)
{
    public static AttendanceDetails CreateFromResult(DateOnly from, DateOnly to, DateOnly today, int minActiveTimeInSeconds, int attendanceFilter,
        RangeService rangeService, LeaveWithUser[]? leaves, bool isSingleUser, IReadOnlyDictionary<DateOnly, WorkDayWithName> workFreeDays,
        IReadOnlyDictionary<DateOnly, WorkDayWithName> additionalWorkDays,
        Dictionary<DayWorkSummaryGroup, Dictionary<DateOnly, GroupDayWorkSummary[]>> groupedDayWorkSummaries, DayStartShift dayStartShift)
        => new(AttendanceDetailsItem.CreateFromResult(from, to, today, minActiveTimeInSeconds, rangeService, leaves, attendanceFilter, isSingleUser,
            workFreeDays, additionalWorkDays, groupedDayWorkSummaries, dayStartShift));
}
