/*
 * Exports per-user attendance details as a file. The handler parses the export type, then builds
 * the detail rows from the range, team or users, grouping unit, parsed day and hour filters,
 * attendance filter, the client's date and the caller's id. FileDataExportService writes those
 * rows, using the current export settings, into the returned FileStreamResult.
 */
using Oblatix.CyveTor.Server.Client;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;
using Oblatix.CyveTor.Server.DataExport;
using Oblatix.CyveTor.Server.Helpers;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.DataExport.File;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Ui;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance;

/// <summary>
/// GroupBy arrives as an int and is cast to GroupByUnit; a C# cast keeps an out-of-range number as
/// an undefined enum value rather than failing. The days and hours arrive as strings that
/// AnalyticsService's helpers parse.
/// </summary>
[UiRequest(UiRequestAccess.WebSite)]
public record AttendanceExportUserDetailsRequest(DateOnly From, DateOnly To, int? TeamId, string?[]? UserIds,
  int GroupBy, string DaysOfWeek, string HoursOfDay, string AttendanceFilter, string ExportType)
  : IRequest<FileStreamResult>;

public class AttendanceExportUserDetailsRequestHandler : IRequestHandler<AttendanceExportUserDetailsRequest, FileStreamResult>
{
  private readonly AttendanceService _attendanceService;
  private readonly GlobalAppSettings _appSettings;
  private readonly FileDataExportService _fileDataExportService;
  private readonly IUserAccessor _userAccessor;
  private readonly IClientContextAccessor _clientContextAccessor;

  public AttendanceExportUserDetailsRequestHandler(AttendanceService attendanceService,
    GlobalAppSettings appSettings,
    FileDataExportService fileDataExportService,
    IUserAccessor userAccessor, IClientContextAccessor clientContextAccessor)
  {
    _attendanceService = attendanceService;
    _appSettings = appSettings;
    _fileDataExportService = fileDataExportService;
    _userAccessor = userAccessor;
    _clientContextAccessor = clientContextAccessor;
  }

  /// <summary>
  /// Today comes from the client context's time and the user is the signed-in one, so neither can
  /// be set through the request.
  /// </summary>
  public async Task<FileStreamResult> Handle(AttendanceExportUserDetailsRequest request, CancellationToken cancellationToken)
  {
    // The parse ignores case; an unknown name throws before any data is read.
    var exportType = Enum.Parse<ExportType>(request.ExportType, true);
    // The rows are passed to the export unawaited, so the export service consumes them.
    var rows = _attendanceService.GetExportTableWithAttendanceDetailsForUsersAsync(
      request.From,
      request.To,
      request.TeamId,
      request.UserIds,
      (GroupByUnit)request.GroupBy,
      AnalyticsService.ParseDaysOfWeek(request.DaysOfWeek),
      AnalyticsService.ParseHoursOfDays(request.HoursOfDay),
      request.AttendanceFilter, _clientContextAccessor.Context.Time.ToDateOnly(),
      _userAccessor.User.UserId,
      cancellationToken);

    // The export settings are read from a snapshot taken at the time of the call.
    return await _fileDataExportService.GetExportFileAsync(
      rows,
      exportType,
      _appSettings.GetSnapshot().GetExportSettings(),
      cancellationToken
    ).ConfigureAwait(false);
  }
}
