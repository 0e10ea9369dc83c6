/*
 * Builds the attendance summary. It clips the range at the client's today and reads per-group day
 * summaries for the timelines the caller may view. For each group it counts person-days by kind,
 * then totals them into a header with the active share of work days. The range service decides
 * which dates are work days, so work-free days enter only the active-work-free count.
 */
using Oblatix.CyveTor.Server.Client;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance;

/// <summary>
/// Counts each group's person-days up to today (users when GroupBy is null): work days active,
/// absent and on leave, work-free days active, and all work days.
/// </summary>
public class GetAttendanceReportsRequestHandler(TimelineFilterFactory timelineFilterFactory, GroupDayWorkSummaryReport groupDayWorkSummaryReport,
    RangeServiceProvider rangeServiceProvider, IClientContextAccessor clientContextAccessor) : IRequestHandler<GetAttendanceReportsRequest, GetAttendanceReportResponse>
{
    public async Task<GetAttendanceReportResponse> Handle(GetAttendanceReportsRequest request, CancellationToken cancellationToken)
    {
        var today = clientContextAccessor.Context.Time.ToDateOnly();
        // Days after today are left out. For example, To next Friday with today Wednesday gives
        // Wednesday.
        var to = request.To < today ? request.To : today;
        var filter = await timelineFilterFactory.CreateAsync(Operation.ViewTimelines, TimelineFilterUiFactory.CreateTimelineFilters(request.TeamId, request.UserIds),
            cancellationToken).ConfigureAwait(false);
        // A range that starts after today yields an empty result without querying the report.
        var results = to < request.From ? new() : await groupDayWorkSummaryReport.GetAsync(new GroupDayWorkSummaryQuery(request.From, to, filter,
            (GroupByUnit)(request.GroupBy ?? (int)GroupByUnit.User), AnalyticsService.ParseDaysOfWeek(request.DaysOfWeek)?.ToHashSet(),
            AnalyticsService.ParseHoursOfDays(request.HoursOfDay), request.TeamId), cancellationToken).ConfigureAwait(false);
        var rangeService = rangeServiceProvider.Create();

        var items = results.Select(a =>
        {
            // Flattens every date's summaries of the group into one list of person-days. On a work
            // day, leave outranks activity: a day on leave with active time counts as leave, not
            // active. Active, absent and leave thus split the work days exactly.
            var days = a.Value.Values.SelectMany(c => c).ToArray();
            var workDays = days.Where(c => rangeService.IsWorkDay(c.Date)).ToArray();
            return new AttendanceReportItemModel(a.Key.GroupId ?? "", a.Key.Name,
                workDays.Count(c => c.LeaveType == null && c.ActiveTime > TimeSpanSeconds.Zero),
                workDays.Count(c => c.LeaveType == null && c.ActiveTime == TimeSpanSeconds.Zero),
                days.Count(c => !rangeService.IsWorkDay(c.Date) && c.ActiveTime > TimeSpanSeconds.Zero),
                workDays.Count(c => c.LeaveType != null),
                workDays.Length);
        }).ToArray();
        var totalWorkdays = items.Sum(a => a.TotalWorkdayCount);
        var totalActive = items.Sum(a => a.ActiveWorkdayCount);
        // The percentage is active work days over all work days, rounded to two decimals, and null
        // when there are no work days. For example, 7 active of 9 gives 77.78.
        return new GetAttendanceReportResponse(items, new AttendanceReportHeaderModel(totalWorkdays, totalActive, items.Sum(a => a.AbsentWorkdayCount),
            items.Sum(a => a.ActiveWorkFreeDayCount), items.Sum(a => a.LeaveWorkdaysCount), totalWorkdays == 0 ? null : Math.Round(100m * totalActive / totalWorkdays, 2)));
    }
}
