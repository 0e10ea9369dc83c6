/*
 * Builds the start/end time report: each group of daily work summaries becomes one row with
 * average start, end, active and away time and day span. Each row also gets a per-user expected
 * duration and, when presence bounds resolve, counts of late arrivals and early leaves.
 * CreateFromResult first materializes the rows through GetItems, then CreateHeader averages the
 * rows that have data and totals their compliance counts. GroupIdFromKey turns a group key into a
 * user id so per-user settings can be looked up.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.StartEnd
{
    public record StartEndReport(StartEndReportHeader Header, StartEndItem[] Items)
    {
        public static StartEndReport CreateFromResult(DayStartShift dayStartShift,
            RequiredPresence requiredPresence,
            int? expectedUserWorkInSeconds,
            int groupBy,
            Dictionary<int, RequiredPresence> expectedPresenceByUser,
            Dictionary<int, int> expectedDurationByUser,
            Dictionary<DayWorkSummaryGroup, Dictionary<DateOnly, GroupDayWorkSummary[]>> groupedDayWorkSummaries)
        {
            // ToArray runs the lazy Select in GetItems once; the header is then built from these
            // same rows instead of re-running the projection.
            var items = GetItems(dayStartShift, requiredPresence, expectedUserWorkInSeconds, groupBy, expectedPresenceByUser, expectedDurationByUser, groupedDayWorkSummaries).ToArray();
            // Compliance columns need both report-level bounds set and are never shown when
            // grouped by team, even if per-user presence filled the row counts.
            bool includeComplianceColumns = requiredPresence is { From: not null, To: not null } && groupBy != (int)GroupByUnit.Team;
            var header = CreateHeader(items, includeComplianceColumns);

            return new StartEndReport(header, items);
        }

        private static IEnumerable<StartEndItem> GetItems(
            DayStartShift dayStartShift,
            RequiredPresence? requiredPresence,
            int? expectedUserWorkInSeconds,
            int groupBy,
            Dictionary<int, RequiredPresence> expectedPresenceByUser,
            Dictionary<int, int> expectedDurationByUser,
            Dictionary<DayWorkSummaryGroup, Dictionary<DateOnly, GroupDayWorkSummary[]>> groupedDayWorkSummaries)
        {
            return groupedDayWorkSummaries.Select(p =>
            {
                // Merges every date of the group into one array and drops days with zero active
                // time, so idle days do not pull the averages down or count as late or early.
                var gws = p.Value.SelectMany(t => t.Value).Where(t => t.ActiveTime > TimeSpanSeconds.Zero).ToArray();

                // Active and away averages cast the sum to int and divide by the day count, so
                // they truncate: a sum of 7201 seconds over 2 days gives 3600. Duration averages
                // each day's start-to-end span from RangeService.GetDuration and truncates it
                // through the int? cast.
                var result = new StartEndItem()
                {
                    GroupId = p.Key.GroupId,
                    GroupName = p.Key.Name,
                    DataExists = gws.Any(),
                    AverageStartTime = !gws.Any() ? null : WorkTimeSettingsExtensions.StartTimeSpanToSecondsWithDayStartShift((TimeSpan)gws.AverageStartTime(u => u.DayInterval.Start, dayStartShift).ToTimeSpanSeconds(), dayStartShift),
                    AverageEndTime = !gws.Any() ? null : WorkTimeSettingsExtensions.EndTimeSpanToSecondsWithDayStartShift((TimeSpan)gws.AverageEndTime(x => x.DayInterval.End, dayStartShift).ToTimeSpanSeconds(), dayStartShift),
                    AverageActiveTime = !gws.Any() ? null : (int)gws.Sum(y => y.ActiveTime) / gws.Length,
                    AverageAwayTime = !gws.Any() ? null : (int)gws.Sum(s => s.AwayTime) / gws.Length,
                    Duration = !gws.Any() ? null : (int?)gws.Average(s => RangeService.GetDuration((TimeSpan)s.DayInterval.Start.ToTimeSpanSeconds(), (TimeSpan)s.DayInterval.End.ToTimeSpanSeconds()))
                };

                // A null id, as for team groupings, leaves ExpectedDuration null. Otherwise a
                // per-user value from expectedDurationByUser wins, with expectedUserWorkInSeconds
                // as the fallback.
                var groupId = GroupIdFromKey(result.GroupId, groupBy);
                result.ExpectedDuration =
                    groupId.HasValue ? CustomWorkTimeSettingsHelper.GetExpectedDurationForUser(groupId.Value, expectedDurationByUser) ?? expectedUserWorkInSeconds : null;

                // Without a user id both bounds are null, so the compliance fields below stay
                // unset for this row.
                RequiredPresence requiredFromTo = groupId.HasValue
                    ? CustomWorkTimeSettingsHelper.GetRequiredPresenceForUser(groupId.Value, requiredPresence, expectedPresenceByUser)
                    : new RequiredPresence(null, null);

                // Compliance is only computed when both the start and the end bound are known.
                if (requiredFromTo is { From: not null, To: not null })
                {
                    // Weekend days are excluded from the late and early counts only; they still
                    // count in the averages above.
                    var filteredGws = gws.Where(s => !s.IsWeekend).ToArray();
                    result.ExpectedStartTime = requiredFromTo.FromTotalSeconds;
                    result.ExpectedEndTime = requiredFromTo.ToTotalSeconds;
                    // Comparisons are strict: a shifted end exactly at the required end is not
                    // early, and a shifted start exactly at the required start is not late. If all
                    // remaining days are weekends, both counts are null rather than 0.
                    result.DaysEarlyLeave = !filteredGws.Any() ? null : filteredGws.Count(s => WorkTimeSettingsExtensions.EndTimeSpanToSecondsWithDayStartShift((TimeSpan)s.DayInterval.End.ToTimeSpanSeconds(), dayStartShift) < requiredFromTo.ToTotalSeconds);
                    result.DaysLateForWork = !filteredGws.Any() ? null : filteredGws.Count(s => WorkTimeSettingsExtensions.StartTimeSpanToSecondsWithDayStartShift((TimeSpan)s.DayInterval.Start.ToTimeSpanSeconds(), dayStartShift) > requiredFromTo.FromTotalSeconds);
                }

                return result;
            });
        }

        private static StartEndReportHeader CreateHeader(StartEndItem[] items, bool includeComplianceColumns)
        {
            if (items == null || items.Length == 0) return StartEndReportHeader.Empty;

            // Only rows with data are averaged. For these rows the average fields were set from a
            // non-empty array, so the null-forgiving .Value reads hold.
            var itemsWithData = items.Where(p => p.DataExists).ToArray();

            if (itemsWithData.Length == 0) return StartEndReportHeader.Empty;

            var header = StartEndReportHeader.Empty with
            {
                AverageStartTime = (int)itemsWithData.Average(r => r.AverageStartTime!.Value),
                AverageEndTime = (int)itemsWithData.Average(t => t.AverageEndTime!.Value),
                AverageDuration = (int)itemsWithData.Average(x => x.Duration!.Value),
            };

            if (!includeComplianceColumns)
                return header;

            // Sums run over all rows, not only those with data. Nullable Sum skips nulls and
            // yields 0 when every count is null, so the Ok flags are then true.
            var totalEarlyLeave = items.Sum(i => i.DaysEarlyLeave);
            var totalLateForWork = items.Sum(i => i.DaysLateForWork);

            return header with
            {
                RequiredPresenceEnabled = true,
                TotalEarlyLeave = totalEarlyLeave,
                TotalLateForWork = totalLateForWork,
                TotalEarlyLeaveOk = totalEarlyLeave == 0,
                TotalLateForWorkOk = totalLateForWork == 0
            };
        }

        /// <summary>
        /// Only User and UserDevice keys carry a user id: User's is the whole key, UserDevice's the
        /// part before the first ';' (e.g. "17;x" gives 17). Any other groupBy yields null, which turns off
        /// per-user expected duration and required presence for the row. A non-numeric key makes
        /// int.Parse throw.
        /// </summary>
        internal static int? GroupIdFromKey(string? key, int groupBy) => key == null ? null :
            groupBy switch
            {
                (int)GroupByUnit.User => int.Parse(key),
                (int)GroupByUnit.UserDevice => int.Parse(key.Split(';')[0]),
                _ => null
            };
    }
}
