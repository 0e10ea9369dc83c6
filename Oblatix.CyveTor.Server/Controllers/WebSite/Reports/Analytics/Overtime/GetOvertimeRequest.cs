/*
 * Defines the UI request for the overtime summary and its handler, which returns the service's
 * task directly without awaiting it.
 */
using Oblatix.CyveTor.Server.Client;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Overtime;

/// <summary>
/// Each group's overtime over the range's finished days.
/// </summary>
[UiRequest(UiRequestAccess.User)]
public record GetOvertimeRequest(DateOnly From, DateOnly To, int? TeamId, string[]? UserIds, int GroupBy, string? DaysOfWeek) : IRequest<Overtime>;

public class GetOvertimeRequestHandler(OvertimeService overtimeService, IClientContextAccessor clientContextAccessor) : IRequestHandler<GetOvertimeRequest, Overtime>
{
    public Task<Overtime> Handle(GetOvertimeRequest request, CancellationToken cancellationToken)
        => overtimeService.GetOvertimeAsync(request.From, request.To, request.TeamId, request.UserIds!, (GroupByUnit)request.GroupBy,
            AnalyticsService.ParseDaysOfWeek(request.DaysOfWeek)!, clientContextAccessor.Context.Time.ToDateOnly(), cancellationToken);
}
