/*
 * Builds overtime figures for a date range, a team or a set of users, and returns them as a
 * summary, as per-group details or as export rows. Each public method goes through
 * GetOvertimeResultAsync. That method works out the effective end date from the range and today,
 * builds a timeline filter for the view-timelines operation, runs the grouped day-work summary
 * report and creates a range service. The details and export paths also read a settings snapshot
 * for work-free days, additional work days and display formats. The service keeps only its
 * injected dependencies, so calls share no state.
 */
using Oblatix.CyveTor.Server.DataExport;
using Oblatix.CyveTor.Server.Reporting.ReportQueries;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.Display;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using System.Runtime.CompilerServices;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Overtime;

public class OvertimeService
{
    /// <summary>
    /// Creates the range service that is handed, together with the report data, to the Overtime and
    /// OvertimeDetails factories.
    /// </summary>
    private readonly RangeServiceProvider _rangeServiceProvider;
    /// <summary>
    /// Runs the query that returns day summaries grouped by the requested unit.
    /// </summary>
    private readonly GroupDayWorkSummaryReport _groupDayWorkSummaryReport;
    private readonly TimelineFilterFactory _timelineFilterFactory;
    /// <summary>
    /// Read through GetSnapshot at the start of a call, so values within one call stay consistent.
    /// </summary>
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly TranslationCache _translationCache;

    public OvertimeService(TimelineFilterFactory timelineFilterFactory,
                           GroupDayWorkSummaryReport groupDayWorkSummaryReport,
                           RangeServiceProvider rangeServiceProvider,
                           GlobalAppSettings globalAppSettings,
                           TranslationCache translationCache
                          )
    {
        _timelineFilterFactory = timelineFilterFactory;
        _groupDayWorkSummaryReport = groupDayWorkSummaryReport;
        _rangeServiceProvider = rangeServiceProvider;
        _globalAppSettings = globalAppSettings;
        _translationCache = translationCache;
    }

    /// <summary>
    /// Returns the aggregate view. It passes today, the grouped summaries and the first-in-range
    /// flag to Overtime.CreateFromResult; daysOfWeek and the computed end date do not reach the
    /// factory here.
    /// </summary>
    public async Task<Overtime> GetOvertimeAsync(DateOnly from, DateOnly to,
                                                 int? teamId, string[] userIds,
                                                 GroupByUnit groupBy,
                                                 DayOfWeek[] daysOfWeek,
                                                 DateOnly today,
                                                 CancellationToken cancellationToken)
    {
        var overtimeResult = await GetOvertimeResultAsync(from, to,
                                                          teamId, userIds,
                                                          groupBy, daysOfWeek,
                                                          today,
                                                          cancellationToken);

        return Overtime.CreateFromResult(overtimeResult.RangeService,
                                         today,
                                         overtimeResult.GroupedDayWorkSummaries,
                                         overtimeResult.IsTodayFirstInRange);
    }

    /// <summary>
    /// The result has one entry per group the report returned, under the same keys, so an empty
    /// report gives an empty dictionary.
    /// </summary>
    public async Task<Dictionary<DayWorkSummaryGroup, OvertimeDetails[]>> GetOvertimeDetailsAsync(DateOnly from, DateOnly to,
                                                                                                  int? teamId, string[] userIds,
                                                                                                  GroupByUnit groupBy,
                                                                                                  DayOfWeek[] daysOfWeek,
                                                                                                  DateOnly today,
                                                                                                  bool includeLeaveType,
                                                                                                  CancellationToken cancellationToken)
    {
        var overtimeResult = await GetOvertimeResultAsync(from, to,
                                                          teamId, userIds,
                                                          groupBy, daysOfWeek,
                                                          today,
                                                          cancellationToken);

        // Taken once so that every group below is built with the same work-free and additional
        // work days.
        var settingsSnapshot = _globalAppSettings.GetSnapshot();

        // Each group is wrapped in its own single-entry dictionary, so OvertimeDetails sees only
        // that group's summaries. With groups A and B, the factory runs twice, each time with one
        // entry. The range starts at from but ends at the computed ToDate, not the requested to.
        return overtimeResult.GroupedDayWorkSummaries.ToDictionary(keyValuePair => keyValuePair.Key,
                                                                   keyValuePair => OvertimeDetails.CreateFromResult(overtimeResult.RangeService,
                                                                                                                    daysOfWeek,
                                                                                                                    settingsSnapshot.GetWorkFreeDays(),
                                                                                                                    settingsSnapshot.GetAdditionalWorkDays(),
                                                                                                                    new Dictionary<DayWorkSummaryGroup, Dictionary<DateOnly, GroupDayWorkSummary[]>> { { keyValuePair.Key, keyValuePair.Value } },
                                                                                                                    from,
                                                                                                                    overtimeResult.ToDate,
                                                                                                                    today,
                                                                                                                    overtimeResult.IsTodayFirstInRange,
                                                                                                                    includeLeaveType));
    }

    /// <summary>
    /// Streams a table. The first row is a six-column translated header, followed by one six-column
    /// row per detail of every group. EnumeratorCancellation lets a token supplied through
    /// WithCancellation reach this method.
    /// </summary>
    public async IAsyncEnumerable<object[]> GetExportTableWithOvertimeDetailsForUsersAsync(DateOnly from, DateOnly to,
                                                                                           int? teamId, string[] userIds,
                                                                                           GroupByUnit groupBy,
                                                                                           DayOfWeek[] daysOfWeek,
                                                                                           DateOnly today,
                                                                                           [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Read before the header is yielded; the date and display formats used for every row come
        // from this one snapshot.
        var settingsSnapshot = _globalAppSettings.GetSnapshot();

        var translation = await _translationCache.GetTranslationAsync(false, cancellationToken);

        // The column order here must match the order of values in the data rows below.
        yield return
        [
            translation.Mapper["name"],
            translation.Mapper["date"],
            translation.Mapper["startTime"],
            translation.Mapper["endTime"],
            translation.Mapper["administration.worktime.title"],
            translation.Mapper["overtime.title"],
        ];

        // Both branches call the details method with includeLeaveType set to false, so the export
        // never asks for leave types.
        var detailsByGroup = new Dictionary<DayWorkSummaryGroup, OvertimeDetails[]>();
        if (teamId != null)
        {
            var teamDetails = await GetOvertimeDetailsAsync(from, to,
                                                            teamId, userIds,
                                                            groupBy, daysOfWeek,
                                                            today,
                                                            false,
                                                            cancellationToken);

            // One group per team, or per member when grouped by user.
            foreach (var keyValue in teamDetails)
                detailsByGroup.Add(keyValue.Key, keyValue.Value);
        }
        else
        {
            // In this branch teamId is already null, so the call passes the user list alone to the
            // filter.
            detailsByGroup = await GetOvertimeDetailsAsync(from, to,
                                                           null, userIds,
                                                           groupBy, daysOfWeek,
                                                           today,
                                                           false,
                                                           cancellationToken);
        }

        // These three formats are read once and reused for every row.
        var displayHourFormat = settingsSnapshot.GetDisplayHourFormat();
        var displayStatisticsTimeSpanFormat = settingsSnapshot.GetDisplayStatisticsTimeSpanFormat();
        var displayDecimalSeparator = settingsSnapshot.GetDisplayDecimalSeparator();

        // SelectMany pairs each detail with its group key, so the group name repeats on every row.
        // A group with three details gives three rows. Rows follow the dictionary's enumeration
        // order, with each group's details kept in their array order.
        foreach (var (group, detail) in detailsByGroup.SelectMany(o => o.Value,
                                                                  (o, i) => (o.Key, i)))
        {
            // Date, start and end times go through the date and hour formats. Work time and
            // overtime use the statistics time-span format with the configured decimal separator.
            yield return
            [
                group.Name,
                ServerExportHelper.GetDateString(detail.Date, settingsSnapshot.GetExportDateTimeFormat(), settingsSnapshot.GetDisplayDateFormat()),
                ServerExportHelper.GetTimeOfDayString(detail.StartTime, displayHourFormat),
                ServerExportHelper.GetTimeOfDayString(detail.EndTime, displayHourFormat),
                ServerExportHelper.GetTimespanString(detail.WorkTime, displayStatisticsTimeSpanFormat, displayDecimalSeparator),
                ServerExportHelper.GetTimespanString(detail.Overtime, displayStatisticsTimeSpanFormat, displayDecimalSeparator)
            ];
        }
    }

    /// <summary>
    /// Shared by all public methods. It returns the report data together with the end date and flag
    /// that the callers need to interpret it.
    /// </summary>
    private async Task<OvertimeResult> GetOvertimeResultAsync(DateOnly from, DateOnly to,
                                                              int? teamId, string[] userIds,
                                                              GroupByUnit groupBy, DayOfWeek[] daysOfWeek,
                                                              DateOnly today,
                                                              CancellationToken cancellationToken)
    {
        // toDate replaces the requested to in the query below. isTodayFirstInRange is passed
        // through unchanged for the Overtime and OvertimeDetails factories.
        var (toDate, isTodayFirstInRange) = CalculateOvertimeHelper.CalculateToDateRangeForOvertime(from, to, today);

        // The UI-level team and user selection becomes filters, and the factory turns them into a
        // predicate for the ViewTimelines operation.
        var filterPredicate = await _timelineFilterFactory.CreateAsync(Operation.ViewTimelines,
                                                                       TimelineFilterUiFactory.CreateTimelineFilters(teamId, userIds),
                                                                       cancellationToken);

        // daysOfWeek is turned into a set for the query. The null-conditional keeps a null array
        // as null instead of throwing. teamId is passed to the query as well as to the filter.
        var query = new GroupDayWorkSummaryQuery(from, toDate,
                                                 filterPredicate,
                                                 groupBy, daysOfWeek?.ToHashSet(),
                                                 null, teamId);

        // The result maps each group to its summaries per date. GetOvertimeDetailsAsync relies on
        // this shape when it splits the groups.
        var groupedDayWorkSummaryWorkHoursOvertimes = await _groupDayWorkSummaryReport.GetAsync(query, cancellationToken);

        // A new range service is created on every call rather than held in a field.
        var rangeService = _rangeServiceProvider.Create();

        return new OvertimeResult(rangeService, toDate,
                                  isTodayFirstInRange,
                                  groupedDayWorkSummaryWorkHoursOvertimes);
    }
}
