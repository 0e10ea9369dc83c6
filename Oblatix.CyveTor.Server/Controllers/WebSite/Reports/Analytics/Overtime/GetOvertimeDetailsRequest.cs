/*
 * Defines the UI request for per-day overtime details and its handler. The handler converts the
 * raw request fields and calls OvertimeService. GroupBy arrives as an int and DaysOfWeek as a
 * string. Today is taken from the client context's time, not from the server's clock.
 */
using Oblatix.CyveTor.Server.Client;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Overtime;

/// <summary>
/// Each group's overtime day by day, with the leave type of leave days.
/// </summary>
[UiRequest(UiRequestAccess.User)]
public record GetOvertimeDetailsRequest(DateOnly From, DateOnly To, int? TeamId, string[]? UserIds, int GroupBy, string? DaysOfWeek)
    : IRequest<KeyValuePair<DayWorkSummaryGroup, OvertimeDetails[]>[]>;

public class GetOvertimeDetailsRequestHandler(OvertimeService overtimeService, IClientContextAccessor clientContextAccessor)
    : IRequestHandler<GetOvertimeDetailsRequest, KeyValuePair<DayWorkSummaryGroup, OvertimeDetails[]>[]>
{
    public async Task<KeyValuePair<DayWorkSummaryGroup, OvertimeDetails[]>[]> Handle(GetOvertimeDetailsRequest request, CancellationToken cancellationToken)
        => (await overtimeService.GetOvertimeDetailsAsync(request.From, request.To, request.TeamId, request.UserIds!, (GroupByUnit)request.GroupBy,
            AnalyticsService.ParseDaysOfWeek(request.DaysOfWeek)!, clientContextAccessor.Context.Time.ToDateOnly(), true, cancellationToken).ConfigureAwait(false)).ToArray();
}
