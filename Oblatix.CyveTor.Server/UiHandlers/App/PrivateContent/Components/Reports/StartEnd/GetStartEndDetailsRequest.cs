/*
 * Builds the day by day start and end detail of one group. With a team, the query groups by team;
 * otherwise all chosen users form one group. The day summaries are handed to StartEndDetails
 * together with the settings' expected work time, required presence, work-free days and additional
 * work days.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.StartEnd;

/// <summary>
/// One group's (a team, or the users as one) start, end and duration day by day.
/// </summary>
[UiRequest(UiRequestAccess.User)]
public record GetStartEndDetailsRequest(DateOnly From, DateOnly To, int? TeamId, string[]? UserIds, string? DaysOfWeek) : IRequest<StartEndDetails>;

public class GetStartEndDetailsRequestHandler(TimelineFilterFactory timelineFilterFactory, GroupDayWorkSummaryReport groupDayWorkSummaryReport,
    RangeServiceProvider rangeServiceProvider, GlobalAppSettings appSettings) : IRequestHandler<GetStartEndDetailsRequest, StartEndDetails>
{
    public async Task<StartEndDetails> Handle(GetStartEndDetailsRequest request, CancellationToken cancellationToken)
    {
        var snapshot = appSettings.GetSnapshot();
        var daysOfWeek = AnalyticsService.ParseDaysOfWeek(request.DaysOfWeek);
        var filter = await timelineFilterFactory.CreateAsync(Operation.ViewTimelines, TimelineFilterUiFactory.CreateTimelineFilters(request.TeamId, request.UserIds),
            cancellationToken).ConfigureAwait(false);
        // Hours of day are not filtered here (null), unlike the report handler.
        var results = await groupDayWorkSummaryReport.GetAsync(new GroupDayWorkSummaryQuery(request.From, request.To, filter,
            request.TeamId == null ? GroupByUnit.All : GroupByUnit.Team, daysOfWeek?.ToHashSet(), null, request.TeamId), cancellationToken).ConfigureAwait(false);
        // An empty result gets one empty "All" group, so the detail always has exactly one group.
        if (results.Count == 0)
            results[new DayWorkSummaryGroup(null, "All")] = new();
        // Each user id is the part before the first ';' of its entry and must parse as an integer,
        // or int.Parse throws. For example, "12;x" gives 12, and with no user ids the array is
        // empty.
        return StartEndDetails.CreateFromResult(request.From, request.To, snapshot.GetDayStartShift(), GetStartEndReportRequestHandler.GetExpectedWorkSeconds(snapshot),
            daysOfWeek, GetStartEndReportRequestHandler.GetRequiredPresence(snapshot), rangeServiceProvider.Create(),
            (request.UserIds ?? []).Select(a => int.Parse(a.Split(';')[0])).ToArray(), [], [], snapshot.GetWorkFreeDays(), snapshot.GetAdditionalWorkDays(), results, true);
    }
}
