/*
 * Serves one attendance detail request. The handler passes the request's range, team or users,
 * grouping, day and hour filters, attendance filter and single-user flag to the attendance
 * service. It adds today's date from the client context and the signed-in user's id, and returns
 * the value of the service result's only entry.
 */
using Oblatix.CyveTor.Server.Client;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance;

/// <summary>
/// Attendance day by day; AttendanceFilter "0" lists the active, "1" the absent and those without
/// data, "2" those on leave.
/// </summary>
[UiRequest(UiRequestAccess.User)]
public record GetAttendanceDetailsRequest(DateOnly From, DateOnly To, int? TeamId, string[]? UserIds, int GroupBy, string? DaysOfWeek, string? HoursOfDay,
    string AttendanceFilter, bool SingleUserDetails) : IRequest<AttendanceDetails>;

public class GetAttendanceDetailsRequestHandler(AttendanceService attendanceService, IUserAccessor userAccessor, IClientContextAccessor clientContextAccessor)
    : IRequestHandler<GetAttendanceDetailsRequest, AttendanceDetails>
{
    /// <summary>
    /// Single throws unless the service returns exactly one entry. GroupBy is cast to GroupByUnit
    /// without a range check. The ! after ParseHoursOfDays only silences the nullable warning, so a
    /// missing hours string still arrives as null.
    /// </summary>
    public async Task<AttendanceDetails> Handle(GetAttendanceDetailsRequest request, CancellationToken cancellationToken)
        => (await attendanceService.GetAttendanceAndLeaveDetailsAsync(request.From, request.To, request.TeamId, request.UserIds, (GroupByUnit)request.GroupBy,
            AnalyticsService.ParseDaysOfWeek(request.DaysOfWeek), AnalyticsService.ParseHoursOfDays(request.HoursOfDay)!, request.AttendanceFilter,
            request.SingleUserDetails, clientContextAccessor.Context.Time.ToDateOnly(), false, userAccessor.User.UserId, cancellationToken).ConfigureAwait(false)).Single().Value;
}
