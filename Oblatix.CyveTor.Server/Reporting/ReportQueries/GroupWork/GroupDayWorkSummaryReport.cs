/*
 * Builds a work-time report over a date range, grouped per user, per user device, per team or as
 * one total. Day summaries are read once, keyed by user and environment. Users that are not active
 * in the period are pruned, and the remaining days are filtered by weekday. Two views come from
 * this data: per-environment summaries, and per-user summaries that merge all environments of a
 * day. When the settings' active-time source allows it, the per-user view also gets the tagged
 * time that falls outside active time. The requested grouping then picks a view and keys it by
 * group and by date.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.ActiveUsers;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Teams;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.WebSite;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;

public class GroupDayWorkSummaryReport
{
    private readonly DayWorkSummaryReader _dayWorkSummaryReader;
    private readonly TeamDatabase _teamDatabase;
    private readonly IUserDatabase _userDatabase;
    private readonly TimelinesViewHelper _timelinesViewHelper;
    private readonly GlobalAppSettings _appSettings;
    private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly ActiveUserReader _activeUserReader;

    public GroupDayWorkSummaryReport(DayWorkSummaryReader dayWorkSummaryReader, TeamDatabase teamDatabase, IUserDatabase userDatabase,
        TimelinesViewHelper timelinesViewHelper, GlobalAppSettings appSettings, TimelineEnvironmentDatabase timelineEnvironmentDatabase,
        IAuthorizationTokenAccessor authorizationTokenAccessor, ActiveUserReader activeUserReader)
    {
        _dayWorkSummaryReader = dayWorkSummaryReader;
        _teamDatabase = teamDatabase;
        _userDatabase = userDatabase;
        _timelinesViewHelper = timelinesViewHelper;
        _appSettings = appSettings;
        _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _activeUserReader = activeUserReader;
    }

    /// <summary>
    /// Returns group, then date, then the summaries of that day. A day's array can hold several
    /// entries, one for each user, device or team member that feeds the group. Any GroupBy not
    /// handled below ends in an ArgumentException.
    /// </summary>
    public async Task<Dictionary<DayWorkSummaryGroup, Dictionary<DateOnly, GroupDayWorkSummary[]>>> GetAsync(GroupDayWorkSummaryQuery query,
        CancellationToken cancellationToken = default)
    {
        // No timelines selected means nothing can match, so the reader is never called.
        if (query.TimelineFilter == TimelineFilters.NoTimelines)
            return new();

        var dayWorkSummaryQuery = DayWorkSummaryQuery.GroupByUserEnvironment(query.From, query.To, query.HoursOfDay) with
        {
            Filter = query.TimelineFilter,
        };
        // Keys are user-environment pairs. The next call prunes this same dictionary in place, so
        // every view built below already excludes the dropped users.
        var summaries = await _dayWorkSummaryReader.GetAsync<UserEnvironment>(dayWorkSummaryQuery, cancellationToken).ConfigureAwait(false);
        await RemoveInactiveArchivedUsersAsync(summaries, query.From, query.To, cancellationToken).ConfigureAwait(false);

        var appSettings = _appSettings.GetSnapshot();
        var dayStartShift = appSettings.GetDayStartShift();
        // A null DaysOfWeek keeps every day; otherwise a day is kept only if its weekday is
        // listed.
        Func<DayWorkSummary, bool> dayOfWeekFilter = query.DaysOfWeek == null ? a => true : a => query.DaysOfWeek.Contains(a.Date.DayOfWeek);
        // One GroupDayWorkSummary per kept day and environment. The device view uses these, and so
        // do team members bound to a single environment.
        var groupSummariesByUserEnvironment =
            summaries.ToDictionary(a => a.Key, a => a.Value.Where(dayOfWeekFilter).Select(GroupDayWorkSummary.Create).ToArray());

        var serverEnvironmentId = appSettings.GetEnvironmentEnvironmentId();
        var activeTimeSource = appSettings.GetWorkTimeActiveTime().Source;
        // Stays empty when the active-time source is app usage or computer usage. Otherwise, for
        // the server's own environment only, each user-day that has tagged times maps to those
        // tagged times minus its active times, with the day start shift applied. Single throws if
        // one key holds two summaries for the same date.
        IReadOnlyDictionary<(int UserId, DateOnly Day), TimeOnlyInterval[]> inactiveTaggedTimesByUserIdAndDay =
            activeTimeSource is ActiveTimeSource.CyveTorAppUsage or ActiveTimeSource.ActiveComputerUsage
                ? ReadOnlyDictionary<(int, DateOnly), TimeOnlyInterval[]>.Empty
                : summaries
                    .Where(a => a.Key.EnvironmentId == serverEnvironmentId)
                    .SelectMany(a => a.Value.Where(c => c.TaggedTimes.Any()).Select(c => new { a.Key.UserId, DaySummary = c }))
                    .GroupBy(a => new { a.UserId, a.DaySummary.Date }, a => a.DaySummary)
                    .Select(a => new { a.Key.UserId, a.Key.Date, DaySummary = a.Single() })
                    .ToDictionary(
                        a => (a.UserId, a.Date),
                        a => a.DaySummary.TaggedTimes.SubtractIntervals(a.DaySummary.ActiveTimes, dayStartShift).ToArray()
                    );

        // Merges all environments of a user's day into one summary. Example: user 7 with a laptop
        // and a desktop on a Monday gives two entries in the per-environment view but one merged
        // entry here. That entry gets the inactive tagged intervals for (7, Monday), or an empty
        // array if there are none.
        var groupSummariesByUser = summaries.SelectMany(a => a.Value.Where(dayOfWeekFilter), (a, c) => new { a.Key.UserId, a.Key.EnvironmentId, DaySummary = c })
            .GroupBy(a => new { a.UserId, a.DaySummary.Date })
            .Select(a =>
                new { a.Key.UserId, Summary = GroupDayWorkSummary.CreateMerged(a.Select(c => c.DaySummary), inactiveTaggedTimesByUserIdAndDay.GetValueOrDefault((a.Key.UserId, a.Key.Date), Array.Empty<TimeOnlyInterval>()), dayStartShift, activeTimeSource) })
            .GroupBy(a => a.UserId)
            .ToDictionary(a => a.Key, a => a.Select(c => c.Summary).ToArray());

        if (query.GroupBy is GroupByUnit.User or GroupByUnit.UserDevice)
        {
            // Indexing users by id below throws KeyNotFoundException if a summary names a user
            // missing from the database.
            var users = (await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(a => a.UserId);
            if (query.GroupBy == GroupByUnit.UserDevice)
            {
                // The environment lookup is passed to GetDeviceName as a delegate, so whether it
                // runs is left to that helper.
                var environments = (await _timelineEnvironmentDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(a => a.Environment.EnvironmentId);
                return groupSummariesByUserEnvironment.ToDictionary(a =>
                        {
                            return new DayWorkSummaryGroup(TimelineDevice.CreateId(a.Key.UserId, a.Key.EnvironmentId),
                                TimelineDevice.CreateName(
                                    _timelinesViewHelper.GetDeviceName(a.Key.EnvironmentId, serverEnvironmentId, () => environments[a.Key.EnvironmentId].DeviceDisplayName),
                                    users[a.Key.UserId].DisplayName));
                        },
                        a => a.Value.GroupBy(c => c.Date).ToDictionary(d => d.Key, e => e.ToArray())
                    );
            }

            // User groups use the user id, as text, for the group id, and the user's display name
            // for its name.
            return groupSummariesByUser.ToDictionary(a => new DayWorkSummaryGroup(a.Key.ToString(), users[a.Key].DisplayName), a => a.Value.GroupBy(c => c.Date).ToDictionary(d => d.Key, e => e.ToArray()));
        }

        if (query.GroupBy == GroupByUnit.Team)
        {
            // Without the general permission only authorized teams are reported; with none of them,
            // return an empty report rather than match all teams.
            var authorizedTeamIds = AuthorizationTokenExtensions.IsAuthorized(_authorizationTokenAccessor.Token, Operation.ViewTimelines)
                ? null
                : AuthorizationTokenTeamExtensions.GetAuthorizedTeamIds(_authorizationTokenAccessor.Token, Operation.ViewTimelines);
            if (authorizedTeamIds != null && !authorizedTeamIds.Any())
                return new();

            // Wraps a single lookup in an array so that both branches of the team selection yield
            // a sequence. An unknown team id leads to an empty report.
            async Task<Team[]> GetTeamAsync(int teamId)
            {
                var team = await _teamDatabase.GetAsync(teamId, cancellationToken).ConfigureAwait(false);
                return team == null ? Array.Empty<Team>() : new[] { team };
            }

            // A null authorizedTeamIds means the general permission was granted, so no team is
            // filtered out.
            Dictionary<int, Team> teams = (query.TeamId == null ? (await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false)) : await GetTeamAsync(query.TeamId.Value))
                .Where(a => authorizedTeamIds == null || authorizedTeamIds.Contains(a.TeamId))
                .ToDictionary(a => a.TeamId);
            // Only the keys are used below: the distinct members across the selected teams.
            Dictionary<TeamMember, Team[]> teamsByTeamMember = teams.Values.SelectMany(a => a.Members, (a, c) => (a, c))
                .GroupBy(a => a.Item2)
                .ToDictionary(a => a.Key, a => a.Select(c => c.Item1).ToArray());
            // A member without an environment takes the user's merged summaries; a member bound to
            // one environment takes only that device's summaries. Members with no data are left
            // out.
            Dictionary<TeamMember, GroupDayWorkSummary[]> groupSummariesByTeamMember = teamsByTeamMember.Keys
                .Select(a => new
                {
                    TeamMember = a,
                    GroupSummaries = a.EnvironmentId == null ? groupSummariesByUser.GetValueOrDefault(a.UserId) : groupSummariesByUserEnvironment.GetValueOrDefault(new UserEnvironment(a.UserId, a.EnvironmentId))
                })
                .Where(a => a.GroupSummaries != null)
                .ToDictionary(a => a.TeamMember, a => a.GroupSummaries!);

            // Each team's days gather the summaries of all its members. A team whose members have
            // no data still appears, with an empty date dictionary.
            return teams.Values.ToDictionary(
                a => new DayWorkSummaryGroup(a.TeamId.ToString(), a.Name),
                a => a.Members.Select(c => groupSummariesByTeamMember.GetValueOrDefault(c)).Where(d => d != null).SelectMany(e => e!)
                    .GroupBy(f => f.Date).ToDictionary(g => g.Key, i => i.ToArray())
            );
        }

        // A single group with a null id, named "All", built over the merged per-user summaries.
        if (query.GroupBy == GroupByUnit.All)
            return new Dictionary<DayWorkSummaryGroup, Dictionary<DateOnly, GroupDayWorkSummary[]>>
            {
                { new DayWorkSummaryGroup(null, "All"), groupSummariesByUser.SelectMany(a => a.Value).GroupBy(a => a.Date).ToDictionary(a => a.Key, a => a.ToArray()) }
            };

        // Reached for any other GroupBy value.
        throw new ArgumentException($"Invalid group by: {query.GroupBy}");
    }

    // Drops the users that were not active in the reported period.
    private async Task RemoveInactiveArchivedUsersAsync(Dictionary<UserEnvironment, DayWorkSummary[]> summaries, DateOnly activeFrom, DateOnly activeTo, CancellationToken cancellationToken)
    {
        // Asks only about the user ids present in the summaries, for the same period as the
        // report.
        IReadOnlySet<int> activeUserIds = (await _activeUserReader.GetActiveUsersAsync(
            new ActiveUserQuery(activeFrom, activeTo, summaries.Keys.Select(a => a.UserId).ToHashSet()),
            cancellationToken).Select(a => a.UserId).ToHashSetAsync(cancellationToken: cancellationToken).ConfigureAwait(false));

        // The keys are copied with ToArray before removal, because removing from a dictionary
        // while enumerating its keys throws.
        summaries.Keys.Where(a => !activeUserIds.Contains(a.UserId)).ToArray().Each(a => summaries.Remove(a));
    }
}
