/*
 * Defines the request that exports overtime details as a file, and its handler. The handler passes
 * three things to FileDataExportService: the table query's task (not awaited here), the export
 * type and the current export settings.
 */
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Client;
using Oblatix.CyveTor.Server.DataExport;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.DataExport.File;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Overtime;

/// <summary>
/// The overtime details as a file: name, date, start, end, work time and overtime.
/// </summary>
[UiRequest(UiRequestAccess.WebSite)]
public record OvertimeExportRequest(DateOnly From, DateOnly To, int? TeamId, string[]? UserIds, int GroupBy, string? DaysOfWeek, string ExportType)
    : IRequest<FileStreamResult>;

public class OvertimeExportRequestHandler(OvertimeService overtimeService, FileDataExportService fileDataExportService, GlobalAppSettings appSettings,
    IClientContextAccessor clientContextAccessor) : IRequestHandler<OvertimeExportRequest, FileStreamResult>
{
    public Task<FileStreamResult> Handle(OvertimeExportRequest request, CancellationToken cancellationToken)
        => fileDataExportService.GetExportFileAsync(overtimeService.GetExportTableWithOvertimeDetailsForUsersAsync(request.From, request.To, request.TeamId,
                request.UserIds!, (GroupByUnit)request.GroupBy, AnalyticsService.ParseDaysOfWeek(request.DaysOfWeek)!, clientContextAccessor.Context.Time.ToDateOnly(),
                cancellationToken),
            Enum.Parse<ExportType>(request.ExportType, true), appSettings.GetSnapshot().GetExportSettings(), cancellationToken);
}
