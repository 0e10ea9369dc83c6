/*
 * Builds the start and end report. The viewable timelines' day summaries are read, grouped as
 * requested and filtered by days and hours. StartEndReport then turns them into averages and late
 * and early days, using the day start shift, required presence and expected work seconds from one
 * settings snapshot. The two static helpers convert those settings and are also used by the detail
 * handler.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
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
/// Each group's average start, end and duration, and its late and early days against the
/// required presence in the settings.
/// </summary>
[UiRequest(UiRequestAccess.User)]
public record GetStartEndReportRequest(DateOnly From, DateOnly To, int? TeamId, string[]? UserIds, int GroupBy, string? DaysOfWeek, string? HoursOfDay)
    : IRequest<StartEndReport>;

public class GetStartEndReportRequestHandler(TimelineFilterFactory timelineFilterFactory, GroupDayWorkSummaryReport groupDayWorkSummaryReport, GlobalAppSettings appSettings)
    : IRequestHandler<GetStartEndReportRequest, StartEndReport>
{
    public async Task<StartEndReport> Handle(GetStartEndReportRequest request, CancellationToken cancellationToken)
    {
        // One snapshot is read, so the shift, presence and expected time all come from the same
        // settings state.
        var snapshot = appSettings.GetSnapshot();
        var filter = await timelineFilterFactory.CreateAsync(Operation.ViewTimelines, TimelineFilterUiFactory.CreateTimelineFilters(request.TeamId, request.UserIds),
            cancellationToken).ConfigureAwait(false);
        var results = await groupDayWorkSummaryReport.GetAsync(new GroupDayWorkSummaryQuery(request.From, request.To, filter, (GroupByUnit)request.GroupBy,
            AnalyticsService.ParseDaysOfWeek(request.DaysOfWeek)?.ToHashSet(), AnalyticsService.ParseHoursOfDays(request.HoursOfDay), request.TeamId), cancellationToken).ConfigureAwait(false);
        return StartEndReport.CreateFromResult(snapshot.GetDayStartShift(), GetRequiredPresence(snapshot), GetExpectedWorkSeconds(snapshot), request.GroupBy, [], [], results);
    }

    /// <summary>
    /// Null times while required presence is off.
    /// </summary>
    public static RequiredPresence GetRequiredPresence(IGlobalAppSettingsSnapshot snapshot)
    {
        var presence = snapshot.GetWorkTimeRequiredPresence();
        // Presence times convert from time of day to TimeSpan; when required presence is off, both
        // are null.
        return presence.Enabled ? new(presence.StartTimeOfDay.ToTimeSpan(), presence.EndTimeOfDay.ToTimeSpan()) : new(null, null);
    }

    /// <summary>
    /// Null while expected work time is off.
    /// </summary>
    public static int? GetExpectedWorkSeconds(IGlobalAppSettingsSnapshot snapshot)
    {
        var hours = snapshot.GetWorkTimeExpectedWorkHours();
        // Hours may be fractional: 7.5 hours gives 27000 seconds, and the cast drops any fraction
        // of a second.
        return hours.Enabled ? (int)(hours.Hours * 3600) : null;
    }
}
