/*
 * Filters users down to those treated as active for a query. Non-archived users always pass, while
 * archived users pass only when a timeline of theirs that counts toward work time has activity
 * overlapping the query range. GetActiveUsersAsync loads and optionally narrows the users, gets
 * from GetInactiveUserIds the archived ones without such activity, and streams the rest in their
 * loaded order.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Activities;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.ActiveUsers;

public class ActiveUserReader
{
    private readonly GlobalAppSettings _appSettings;
    private readonly IUserDatabase _userDatabase;
    private readonly IActivityReportDatabase _activityReportDatabase;
    private readonly ITimelineService _timelineService;

    public ActiveUserReader(GlobalAppSettings appSettings, IUserDatabase userDatabase, IActivityReportDatabase activityReportDatabase, ITimelineService timelineService)
    {
        _appSettings = appSettings;
        _userDatabase = userDatabase;
        _activityReportDatabase = activityReportDatabase;
        _timelineService = timelineService;
    }

    public async IAsyncEnumerable<ServerUser> GetActiveUsersAsync(ActiveUserQuery query, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task();
        var users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
        // A null UserIds means no restriction; otherwise only the listed ids are kept. The one
        // array feeds both the inactive lookup and the yield loop.
        var usersToCheck = users.Where(a => query.UserIds?.Contains(a.UserId) ?? true).ToArray();
        var inactiveUserIds = await GetInactiveUserIds(usersToCheck, query, cancellationToken).ConfigureAwait(false);
        foreach (var user in usersToCheck)
        {
            if (inactiveUserIds.Contains(user.UserId))
            {
                // No need to check this user any further
                continue;
            }

            yield return user;
        }
    }

    /// <summary>
    /// Returns the ids of archived users among those given that have no qualifying activity in the
    /// query range, and an empty set when none are archived.
    /// </summary>
    private async Task<IReadOnlySet<int>> GetInactiveUserIds(ServerUser[] users, ActiveUserQuery query, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task();

        // No need to check active users
        var archivedUserIds = users.Where(a => a.ActiveStatus == UserActiveStatus.Archived).Select(a => a.UserId).ToHashSet();
        if (!archivedUserIds.Any())
        {
            // Don't bother with anything else if there are no archived users
            return ReadOnlySet<int>.Empty;
        }

        var settings = _appSettings.GetSnapshot();
        var workTimeActiveTimeSettings = settings.GetWorkTimeActiveTime();
        // The filter decides, by schema type name, which timelines count toward work time under
        // the configured source.
        var timelineSchemaFilter = workTimeActiveTimeSettings.Source.GetTimelineSchemaFilter();
        var timelines = await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);

        // Only check archived users with timelines that contribute to work time
        var timelineByPublishKey = timelines
            .Where(a => archivedUserIds.Contains(a.OwnerId) && timelineSchemaFilter(a.Schema.Type.Name) && (query.TimelineFilter?.Invoke(a) ?? true))
            .ToDictionary(a => a.PublishKey);
        // Summaries are fetched only for the kept timelines' publish keys, so the lookup in
        // GroupBy below uses the same keys; ToDictionary throws if two kept timelines share a
        // publish key.
        var activitySummaries = await _activityReportDatabase.GetTimelineActivitySummaries(timelineByPublishKey.Keys.ToArray(), cancellationToken).ToArrayAsync(cancellationToken).ConfigureAwait(false);
        var dayStartShift = settings.GetDayStartShift();
        // Per owner, the earliest first start and the latest last end are turned into dates using
        // the day-start shift. A user counts as active when this span overlaps From to To:
        // activity from day 3 to day 5 overlaps a query from day 5 to day 9, since 5 >= 5 and 3 <=
        // 9.
        var usersWithActivity = activitySummaries
            .GroupBy(a => timelineByPublishKey[a.TimelinePublishKey].OwnerId)
            .Select(a => new
            {
                UserId = a.Key,
                FirstActivityStartDate = a.Min(c => c.FirstActivityStartTime).ShiftedStartDate(dayStartShift),
                LastActivityEndDate = a.Max(d => d.LastActivityEndTime).ShiftedEndDate(dayStartShift),
            })
            .Where(a => a.LastActivityEndDate >= query.From && a.FirstActivityStartDate <= query.To)
            .Select(a => a.UserId)
            .ToHashSet();
        // Archived users without overlapping activity, including those with no matching timelines
        // or summaries, make up the inactive set.
        return archivedUserIds.Except(usersWithActivity).ToHashSet();
    }
}
