/*
 * Builds attendance reports by combining daily work summaries with leave records, and streams them
 * as an export table. GetAttendanceAndLeaveDetailsAsync reads the settings, loads leaves through
 * GetForUsersAsync when needed, builds a timeline filter and queries the group day work summary
 * report. It then passes everything to AttendanceDetails.CreateFromResult, once for all groups on
 * screen or once per group when exporting. The export method calls it with exporting set, yields a
 * translated header row, then yields one row per details item with the group name, a formatted
 * date and a status from GetStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.StartEnd;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Server.DataExport;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance
{
    /// <summary>
    /// Holds no state of its own beyond the injected services, so one instance can serve many
    /// report requests.
    /// </summary>
    public class AttendanceService
    {
        private readonly RangeServiceProvider _rangeServiceProvider;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly TimelineFilterFactory _timelineFilterFactory;
        private readonly GroupDayWorkSummaryReport _groupDayWorkSummaryReport;
        private readonly TranslationCache _translationCache;
        private readonly LeaveService _leaveService;

        public AttendanceService(
         RangeServiceProvider rangeServiceProvider,
         GlobalAppSettings globalAppSettings,
         GroupDayWorkSummaryReport groupDayWorkSummaryReport,
         TimelineFilterFactory timelineFilterFactory,
         TranslationCache translationCache,
         LeaveService leaveService)
        {
            _rangeServiceProvider = rangeServiceProvider;
            _globalAppSettings = globalAppSettings;
            _timelineFilterFactory = timelineFilterFactory;
            _groupDayWorkSummaryReport = groupDayWorkSummaryReport;
            _translationCache = translationCache;
            _leaveService = leaveService;
        }

        /// <summary>
        /// Returns a single entry keyed by an unnamed group for on-screen use, or one entry per
        /// result group when exporting.
        /// </summary>
        public async Task<Dictionary<DayWorkSummaryGroup, AttendanceDetails>> GetAttendanceAndLeaveDetailsAsync(
            DateOnly from,
            DateOnly to,
            int? teamId,
            string[]? userIds,
            GroupByUnit groupBy,
            DayOfWeek[]? daysOfWeek,
            TimeOnlyHoursInterval hoursOfDay,
            string attendanceFilter,
            bool singleUserDetails,
            DateOnly today,
            bool exporting,
            int currentUserId,
            CancellationToken cancellationToken)
        {
            // Read once and reused for every setting lookup below, including the work-free days
            // passed in each branch.
            var globalAppSettingsSnapshot = _globalAppSettings.GetSnapshot();
            // The expected hours hold their fraction, so minutes count; for example, 7.5 hours
            // gives 27000 seconds.
            var expectedUserWorkSeconds = Convert.ToInt32(TimeSpan.FromHours(globalAppSettingsSnapshot.GetWorkTimeExpectedWorkHours().Hours).TotalSeconds);
            // A fresh range service per call, handed to every CreateFromResult call in this
            // request.
            var rangeService = _rangeServiceProvider.Create();
            // The parse result is ignored; a filter string that is not an integer leaves the value
            // at 0.
            int.TryParse(attendanceFilter, out var attendanceFilterValue);

            var leaves = Array.Empty<LeaveWithUser>();
            // Reduces to: leaves load unless grouping is by team and single-user details are off,
            // so team-level views get the empty array.
            if (groupBy != GroupByUnit.Team && !singleUserDetails || singleUserDetails)
            {
                leaves = await GetForUsersAsync(teamId, userIds, currentUserId, groupBy, cancellationToken)
                    .ConfigureAwait(false);
            }

            // Only the filter's Invoke method is kept, as the delegate the summary query applies
            // to timelines.
            var timelineFilter = (await _timelineFilterFactory.CreateAsync(Operation.ViewTimelines,
                    TimelineFilterUiFactory.CreateTimelineFilters(teamId, userIds), cancellationToken: cancellationToken))
                .Invoke;

            // When the range starts before today, the query runs through today instead of the
            // requested end. With from before today, toDate is today whether to is earlier or
            // later. Otherwise the requested end is used. The unmodified to still goes to
            // CreateFromResult.
            var toDate = from < today ? today : to;
            var dayStartShift = globalAppSettingsSnapshot.GetDayStartShift();
            var results = await _groupDayWorkSummaryReport.GetAsync(new GroupDayWorkSummaryQuery(
                from,
                toDate,
                timelineFilter,
                groupBy,
                daysOfWeek?.ToHashSet(),
                hoursOfDay,
                teamId), cancellationToken);

            var details = new Dictionary<DayWorkSummaryGroup, AttendanceDetails>();
            // Fetched once outside the loop so every export group uses the same additional work
            // days.
            var additionalWorkDays = globalAppSettingsSnapshot.GetAdditionalWorkDays();
            // For export, each group gets its own details built from a one-entry result map, so
            // rows keep their group name; the single-user flag is forced true, and each group gets
            // only its own user's leaves (none for a team or everyone).
            if (exporting)
            {
                foreach (var (group, summariesByDate) in results)
                {
                    details.Add(group,
                        AttendanceDetails.CreateFromResult(
                            from,
                            to,
                            today,
                            expectedUserWorkSeconds,
                            attendanceFilterValue,
                            rangeService,
                            leaves.Where(a => StartEndReport.GroupIdFromKey(group.GroupId, (int)groupBy) == a.User.UserId).ToArray(),
                            true,
                            globalAppSettingsSnapshot.GetWorkFreeDays(),
                            additionalWorkDays,
                            new Dictionary<DayWorkSummaryGroup, Dictionary<DateOnly, GroupDayWorkSummary[]>>()
                            {
                                { group, summariesByDate }
                            }, dayStartShift
                        ));
                }
            }
            else
            {
                // The empty-named group with a null id acts as a single bucket holding details
                // over all result groups together.
                details.Add(new DayWorkSummaryGroup(null, string.Empty),
                    AttendanceDetails.CreateFromResult(
                        from,
                        to,
                        today,
                        expectedUserWorkSeconds,
                        attendanceFilterValue,
                        rangeService,
                        leaves,
                        singleUserDetails,
                        globalAppSettingsSnapshot.GetWorkFreeDays(),
                        additionalWorkDays,
                        results, dayStartShift));
            }

            return details;
        }

        /// <summary>
        /// Yields a header row first, then data rows in the same column order: name, date, status.
        /// </summary>
        public async IAsyncEnumerable<object[]> GetExportTableWithAttendanceDetailsForUsersAsync(
            DateOnly from,
            DateOnly to,
            int? teamId,
            string[]? userIds,
            GroupByUnit groupBy,
            DayOfWeek[]? daysOfWeek,
            TimeOnlyHoursInterval hoursOfDay,
            string attendanceFilter,
            DateOnly today,
            int currentUserId,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var globalAppSettingsSnapshot = _globalAppSettings.GetSnapshot();

            // The header cells come from the translation's Mapper, and GetStatus uses the same
            // translation for each row.
            var translation = await _translationCache.GetTranslationAsync(false, cancellationToken);
            yield return new object[]
            {
                translation.Mapper["name"],
                translation.Mapper["date"],
                translation.Mapper["status"],
            };

            var results = new Dictionary<DayWorkSummaryGroup, AttendanceDetails>();
            // Both branches request export mode with single-user details off. The team branch
            // copies entries into the prepared dictionary, while the other branch takes the
            // returned one directly.
            if (teamId != null)
            {
                // One group per team, or per member when grouped by user.
                foreach (var (key, value) in await GetAttendanceAndLeaveDetailsAsync(from, to, teamId, userIds, groupBy, daysOfWeek,
                        hoursOfDay, attendanceFilter, false, today, true, currentUserId, cancellationToken)
                    .ConfigureAwait(false))
                    results.Add(key, value);
            }
            else
            {
                results = await GetAttendanceAndLeaveDetailsAsync(from, to, null, userIds,
                        groupBy, daysOfWeek, hoursOfDay, attendanceFilter, false, today, true, currentUserId, cancellationToken)
                    .ConfigureAwait(false);
            }

            // Flattens each group's items, pairing every item with its group key. A group with
            // three items yields three rows carrying the same name.
            var rows = results.SelectMany(x => x.Value.Items, (a, b) => new { a.Key, Item =  b });
            foreach (var source in rows)
            {
                yield return new object[]
                {
                    source.Key.Name,
                    ServerExportHelper.GetDateString(source.Item.Date.ToDateTime(TimeOnly.MinValue),
                        globalAppSettingsSnapshot.GetExportDateTimeFormat(),
                        globalAppSettingsSnapshot.GetDisplayDateFormat()
                    ),
                    GetStatus(source.Item, translation)
                };
            }
        }

        /// <summary>
        /// Builds a leave query for the given team or users with the widest possible date range, so
        /// no leaves are dropped by date here, then fetches the leaves with their users.
        /// </summary>
        private async Task<LeaveWithUser[]> GetForUsersAsync(
            int? teamId,
            string[]? userIds,
            int currentUserId,
            GroupByUnit groupByUnit,
            CancellationToken cancellationToken)
        {
            var leaveQuery = await _leaveService.CreateLeaveQueryAsync(teamId, userIds, currentUserId, DateOnly.MinValue, DateOnly.MaxValue,
                    groupByUnit, cancellationToken)
                .ConfigureAwait(false);
            return await _leaveService.GetWithUserAsync(leaveQuery, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Leave takes priority over attendance. A translated attendance status is shown only when
        /// the item has exactly one non-null user. A null, empty or multi-user list falls through
        /// to a dash.
        /// </summary>
        private static string GetStatus(AttendanceDetailsItem item, ITranslation translation)
        {
            if (item.LeaveTypesWithUsers != null)
            {
                // When several leave types apply, only the first one's name is shown.
                return item.LeaveTypesWithUsers[0].Type.Name;
            }

            var user = item.Users;
            if (user is [{ } attendanceUser])
            {
                // The translation key is the fixed prefix plus the status enum name passed through
                // ToCamelCase.
                return translation.Translate("attendance.attendanceStatus." +
                                             attendanceUser.AttendanceStatus.ToString().ToCamelCase());
            }

            return "-";
        }
    }
}
