/*
 * Response data for an attendance report: an array of rows, each giving one group's id, name and
 * day counts, plus a header of overall totals.
 */
using Oblatix.CyveTor.Shared.Mediator;


namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance;

public record GetAttendanceReportResponse(
	AttendanceReportItemModel[] Items,
	AttendanceReportHeaderModel Header
	);

public record AttendanceReportItemModel(
	string GroupId,
	string GroupName,
	int ActiveWorkdayCount,
	int AbsentWorkdayCount,
	int ActiveWorkFreeDayCount,
	int LeaveWorkdaysCount,
	int TotalWorkdayCount
	);

/// <summary>
/// Totals across the report; PercentWorkdaysWorked is nullable, so it can be absent while the
/// counts are set.
/// </summary>
public record AttendanceReportHeaderModel(
	int TotalWorkdays,
	int TotalActiveWorkdays,
	int TotalAbsentWorkdays,
	int TotalActiveWorkFreeDays,
	int TotalLeaveDays,
	decimal? PercentWorkdaysWorked
	);
