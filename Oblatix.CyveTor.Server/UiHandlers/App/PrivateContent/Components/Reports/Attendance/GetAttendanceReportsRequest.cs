/*
 * Request for the attendance report between From and To, optionally narrowed by team, user ids, a
 * grouping choice and day-of-week and hour-of-day strings, answered with
 * GetAttendanceReportResponse.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;
using System;


namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance;

[UiRequest(UiRequestAccess.User)]
public record GetAttendanceReportsRequest(
	DateOnly From,
	DateOnly To,
	int? TeamId,
	string[] UserIds,
	int? GroupBy,
	string DaysOfWeek,
	string HoursOfDay
	) : IRequest<GetAttendanceReportResponse>;
