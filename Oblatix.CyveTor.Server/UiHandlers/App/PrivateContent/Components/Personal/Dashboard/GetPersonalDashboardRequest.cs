/*
 * Builds the signed-in user's personal dashboard from day work summaries. One read covers every
 * date the report parts need, restricted to items the user owns. The report settings come from
 * those summaries and the expected-work-hours setting. When summaries exist, a single
 * PersonalDayWorkSummaryReport over the current and previous ranges fills each response part;
 * otherwise only the settings are returned.
 */
using Oblatix.CyveTor.Server.Client;
using Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.PersonalReports;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Dashboard;

/// <summary>
/// The signed-in user's dashboard for a range, compared with the range before it; the first day
/// of week starts the week balances and history (Monday by default).
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record GetPersonalDashboardRequest(DateOnly From, DateOnly To, DateOnly PreviousFrom, DateOnly PreviousTo, DayOfWeek FirstDayOfWeek = DayOfWeek.Monday)
    : IRequest<GetPersonalDashboardResponse>;

/// <summary>
/// All null but Settings when the user has no timelines.
/// </summary>
public record GetPersonalDashboardResponse(
    PersonalDayWorkSummaryReportComparison? Comparison,
    PersonalReportStartEndViolations? StartEndViolations,
    PersonalReportWorkTimeViolations? WorkTimeViolations,
    PersonalReportUntaggedTime? UntaggedTime,
    PersonalReportWorkHistory? WorkHistory,
    PersonalReportWeekMonthOvertimeBalance? OvertimeBalance,
    DayWorkSummary? Today,
    PersonalReportLeave? UpcomingLeave,
    PersonalReportSettings Settings);

public class GetPersonalDashboardRequestHandler(DayWorkSummaryReader dayWorkSummaryReader, IUserAccessor userAccessor, IClientContextAccessor clientContextAccessor,
    GlobalAppSettings appSettings, TranslationCache translationCache) : IRequestHandler<GetPersonalDashboardRequest, GetPersonalDashboardResponse>
{
    public async Task<GetPersonalDashboardResponse> Handle(GetPersonalDashboardRequest request, CancellationToken cancellationToken)
    {
        var userId = userAccessor.User.UserId;
        // Today is the client's date, taken from its context time, and it anchors the history
        // months and the current week.
        var today = clientContextAccessor.Context.Time.ToDateOnly();
        // Every date any part reads: both ranges, the three months of history and this week.
        DateOnly[] dates = [request.From, request.To, request.PreviousFrom, request.PreviousTo, today.MonthEnd().AddMonths(-2).MonthStart(), today.MonthEnd(), today.WeekStart(request.FirstDayOfWeek)];
        // The read spans the earliest to the latest of those dates. For today in month M, the end
        // of M minus two months and then its month start gives the first day of M-2, so the
        // history covers three calendar months. The result is grouped by user, so the lookup below
        // is null when the user has no summaries.
        var summaries = await dayWorkSummaryReader.GetAsync(DayWorkSummaryQuery.GroupByUser(dates.Min(), dates.Max(), null) with { Filter = a => a.OwnerId == userId },
            cancellationToken).ConfigureAwait(false);
        var expectedWorkHours = appSettings.GetSnapshot().GetWorkTimeExpectedWorkHours();
        var days = summaries.GetValueOrDefault(userId);
        // The first-activity date is the first day, in returned order, marked after the first
        // activity time. Expected hours become whole seconds; for example, 7.5 hours gives 27000,
        // with any fraction of a second cut off. The value is null when the setting is disabled.
        var settings = new PersonalReportSettings(days?.FirstOrDefault(a => a.IsAfterFirstActivityTime)?.Date, request.FirstDayOfWeek,
            expectedWorkHours.Enabled ? new TimeSpanSeconds((long)(expectedWorkHours.Hours * 3600)) : null);
        // Without summaries, neither the report nor the translation is loaded.
        if (days == null)
            return new(null, null, null, null, null, null, null, null, settings);

        var report = new PersonalDayWorkSummaryReport(today, Interval.Create(request.From, request.To), Interval.Create(request.PreviousFrom, request.PreviousTo), days,
            await translationCache.GetTranslationAsync(true, cancellationToken).ConfigureAwait(false), settings);
        // Every part is computed from the same report, so all parts share one read and one value
        // of today.
        return new(report.GetComparisonData(), report.GetStartEndViolations(), report.GetWorkTimeViolations(), report.GetUntaggedTimeForLast3Months(),
            report.GetWorkHistoryForTheLast3Months(), report.GetWeekMonthOvertimeBalance(), report.GetTodayDaySummary(), report.GetUpcomingUserLeave(), settings);
    }
}
