/*
 * Assembles the team dashboard. It builds a filter of the timelines the caller may view and reads
 * per-user day summaries once, for the span covering both periods and today. Those days are then
 * sliced into the period comparison, late and early days, work time violations, today's leaves and
 * missing days. Upcoming leaves come from the leave database, limited to users present in the
 * summaries. Users are sorted by display name, which is empty when unknown.
 */
using Oblatix.CyveTor.Server.Client;
using Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

/// <summary>
/// The team's (or users') days of both periods and today, read for the users the caller may view.
/// </summary>
public class GetTeamDashboardDayWorkSummaryRequestHandler(DayWorkSummaryReader dayWorkSummaryReader, TimelineFilterFactory timelineFilterFactory,
    IUserDatabase userDatabase, LeaveDatabase leaveDatabase, LeaveTypeDatabase leaveTypeDatabase, IClientContextAccessor clientContextAccessor,
    GlobalAppSettings appSettings) : IRequestHandler<GetTeamDashboardDayWorkSummaryRequest, GetTeamDashboardDayWorkSummaryResponse>
{
    public async Task<GetTeamDashboardDayWorkSummaryResponse> Handle(GetTeamDashboardDayWorkSummaryRequest request, CancellationToken cancellationToken)
    {
        var snapshot = appSettings.GetSnapshot();
        var settings = new TeamDashboardSettingsModel(snapshot.GetWorkTimeExpectedWorkHours().Enabled, snapshot.GetWorkTimeRequiredPresence().Enabled,
            snapshot.GetAnnualLeaveAllowanceEnabled());
        var filter = await timelineFilterFactory.CreateAsync(Operation.ViewTimelines, TimelineFilterUiFactory.CreateTimelineFilters(request.TeamId, request.UserIds),
            cancellationToken).ConfigureAwait(false);
        // With no viewable timelines nothing is read, and the empty response still carries the
        // settings.
        if (filter == TimelineFilters.NoTimelines)
            return GetTeamDashboardDayWorkSummaryResponse.Empty with { Settings = settings };

        var today = clientContextAccessor.Context.Time.ToDateOnly();
        // One read covers every date the dashboard needs, from the earliest to the latest of these
        // five. For example, a previous period in March, a current one in April and today in May
        // read March to May.
        DateOnly[] dates = [request.CurrentPeriodFrom, request.CurrentPeriodTo, request.PreviousPeriodFrom, request.PreviousPeriodTo, today];
        var summaries = await dayWorkSummaryReader.GetAsync(DayWorkSummaryQuery.GroupByUser(dates.Min(), dates.Max(), null) with { Filter = filter },
            cancellationToken).ConfigureAwait(false);
        var names = (await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(a => a.UserId, a => a.DisplayName);
        var users = summaries.Select(a => (Name: names.GetValueOrDefault(a.Key, ""), Days: a.Value)).OrderBy(a => a.Name).ToArray();

        // Current keeps every day of the current period, including today and later. Past also
        // drops today and later, so the totals and violations count only finished days.
        DayWorkSummary[] Current(DayWorkSummary[] days) => days.Where(a => a.Date >= request.CurrentPeriodFrom && a.Date <= request.CurrentPeriodTo).ToArray();
        DayWorkSummary[] Past(DayWorkSummary[] days, DateOnly from, DateOnly to) => days.Where(a => a.Date >= from && a.Date <= to && a.Date < today).ToArray();
        // A day counts as missing only when the user should have worked, recorded no work time and
        // the day is over.
        bool IsMissing(DayWorkSummary day) => day.ShouldBeAtWork && day.WorkTime == TimeSpanSeconds.Zero && day.Date < today;

        var current = users.SelectMany(a => Past(a.Days, request.CurrentPeriodFrom, request.CurrentPeriodTo)).ToArray();
        var previous = users.SelectMany(a => Past(a.Days, request.PreviousPeriodFrom, request.PreviousPeriodTo)).ToArray();
        // Both periods are summed the same way from finished days only, so a current period still
        // running compares its elapsed part with the whole previous one.
        var comparison = new TeamDashboardDayWorkSummaryPeriodicalComparisonModel(
            current.Sum(a => a.WorkTime), current.Sum(a => a.ExpectedWorkTime), current.Sum(a => a.Overtime), current.Count(IsMissing), current.Count(a => a.LeaveType != null),
            previous.Sum(a => a.WorkTime), previous.Sum(a => a.ExpectedWorkTime), previous.Sum(a => a.Overtime), previous.Count(IsMissing), previous.Count(a => a.LeaveType != null));

        // Late and early dates use Current, so today counts. Users with neither are left out.
        var startEndViolations = users.Select(a => new TeamDashboardStartEndViolationsModel(a.Name,
                Current(a.Days).Where(c => c.ArrivedLate).Select(c => c.Date).ToArray(), Current(a.Days).Where(c => c.LeftEarly).Select(c => c.Date).ToArray()))
            .Where(a => a.ArrivedLate.Length + a.LeftEarly.Length > 0).ToArray();
        // The difference is work time minus expected time, and negative when short: 30 h worked
        // against 32 h expected gives -2 h.
        var workTimeViolations = users.Select(a => (a.Name, Days: Past(a.Days, request.CurrentPeriodFrom, request.CurrentPeriodTo).Where(c => c.WorkTimeViolation).ToArray()))
            .Where(a => a.Days.Length > 0)
            .Select(a => new TeamDashboardWorkTimeViolationsModel(a.Name, a.Days.Length, a.Days.Sum(c => c.WorkTime), a.Days.Sum(c => c.ExpectedWorkTime),
                a.Days.Sum(c => c.WorkTime) - a.Days.Sum(c => c.ExpectedWorkTime)))
            .ToArray();
        // Only a summary dated today can put a user on leave today. Users without one are left
        // out.
        var onLeave = users.Select(a => (a.Name, a.Days.FirstOrDefault(c => c.Date == today)?.LeaveType))
            .Where(a => a.LeaveType != null).Select(a => new TeamDashboardOnLeaveModel(a.Name, a.LeaveType!)).ToArray();
        var missingData = users.Select(a => new TeamDashboardMissingDataModel(a.Name, Current(a.Days).Where(IsMissing).Select(c => c.Date).ToArray()))
            .Where(a => a.Days.Length > 0).ToArray();

        var leaveTypes = (await leaveTypeDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(a => a.Id);
        // Keeps leaves that start after today, belong to users in the summaries, and are approved
        // or need no approval, earliest first. An unknown leave type id becomes a bare LeaveType
        // carrying that id.
        var upcomingLeaves = (await leaveDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => summaries.ContainsKey(a.UserId) && a.From > today && a.ApprovalStatus is LeaveApprovalStatus.Approved or LeaveApprovalStatus.ApprovalNotRequired)
            .OrderBy(a => a.From)
            .Select(a => new TeamDashboardUpcomingLeavesModel(names.GetValueOrDefault(a.UserId, ""), a.From, a.To, leaveTypes.GetValueOrDefault(a.LeaveTypeId) ?? new LeaveType(a.LeaveTypeId)))
            .ToArray();

        return new GetTeamDashboardDayWorkSummaryResponse(comparison, startEndViolations, workTimeViolations, onLeave, missingData, upcomingLeaves, settings);
    }
}
