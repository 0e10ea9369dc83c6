/*
 * Builds a start/end-times report for a date range: one row per selected date, plus a header built
 * from the same inputs. For each date it finds that day's group summaries and averages their start
 * and end times, using the day start shift. It then works out the duration and its difference from
 * the expected daily work. Days with active time also get exact start and end seconds, average
 * active time and expected presence. The input must hold exactly one summary group.
 */
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.StartEnd;

public class StartEndDetails
{
    public StartEndDetailsHeader Header { get; set; }
    public StartEndDetailsItem[] Items { get; set; }

    /// <summary>
    /// Rows without summaries or without active time carry only date, day type, duration,
    /// difference and leave type; the time fields stay unset.
    /// </summary>
    public static StartEndDetails CreateFromResult(DateOnly fromDate, DateOnly toDate, Oblatix.CyveTor.Shared.Time.DayStartShift dayStartShift, int? expectedUserWorkInSeconds, DayOfWeek[]? daysOfWeek, Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.RequiredPresence? requiredPresence, Controllers.WebSite.Reports.Analytics.RangeService rangeService, int[] userIds, Dictionary<int, Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.RequiredPresence> expectedPresenceByUser, Dictionary<int, int> expectedDurationByUser, IReadOnlyDictionary<DateOnly, Oblatix.CyveTor.Server.WorkFreeDays.WorkDayWithName> workFreeDays, IReadOnlyDictionary<DateOnly, Oblatix.CyveTor.Server.WorkFreeDays.WorkDayWithName> additionalWorkDays, Dictionary<Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork.DayWorkSummaryGroup, Dictionary<DateOnly, Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork.GroupDayWorkSummary[]>> groupedDayWorkSummaries, bool shouldIncludeLeaveType)
    {
        // A null daysOfWeek keeps every date in the range; otherwise only dates on the listed
        // weekdays remain.
        var dates = fromDate.Through(toDate)
            .Where(d => daysOfWeek == null || daysOfWeek.Any(c => c == d.DayOfWeek))
            .ToArray();

        // Single throws unless the dictionary holds exactly one group, so callers must pass a
        // single group's summaries.
        var groupSummaries = groupedDayWorkSummaries.Single().Value.ToArray();

        var items = dates
            .Select(d =>
                {
                    // With no entry for the date, SingleOrDefault yields a default pair whose
                    // Value is null, which marks the day as having no data.
                    var groupSummary = groupSummaries.SingleOrDefault(entry => entry.Key == d).Value;

                    var startTime = (TimeSpan?)groupSummary
                        ?.AverageStartTime(summary => summary.DayInterval?.Start, dayStartShift)
                        ?.ToTimeSpanSeconds();

                    var endTime = (TimeSpan?)groupSummary
                        ?.AverageEndTime(summary => summary.DayInterval?.End, dayStartShift)
                        ?.ToTimeSpanSeconds();

                    // Duration is null for days without summaries, so the difference below also
                    // becomes null through lifted arithmetic.
                    var duration = groupSummary == null
                        ? null
                        : Controllers.WebSite.Reports.Analytics.RangeService.GetDuration(startTime, endTime);

                    var item = new StartEndDetailsItem
                    {
                        Date = d.ToDateTime(),
                        DayType = Controllers.WebSite.Reports.Analytics.Attendance.DayWorkTypeInfoModel.Create(d, workFreeDays, additionalWorkDays, d.IsWeekend()),
                        Duration = duration,
                        DurationDiff = expectedUserWorkInSeconds == null
                            ? null
                            : !rangeService.IsWorkDay(d)
                                ? duration
                                : duration - expectedUserWorkInSeconds,
                        LeaveType = shouldIncludeLeaveType
                            ? groupSummary?.FirstOrDefault()?.LeaveType
                            : null,
                    };

                    // Data holding only zero active time is treated like a day without data and
                    // gets no time fields.
                    if (groupSummary == null || !groupSummary.Any(summary => summary.ActiveTime > Oblatix.CyveTor.Shared.Time.TimeSpanSeconds.Zero))
                    {
                        return item;
                    }

                    // An expected duration is only meaningful for a single user, so it is taken
                    // from the first summary when just one user id is present.
                    item.ExpectedDuration = userIds.Length == 1
                        ? (int?)(long)groupSummary.First().ExpectedWorkTime
                        : null;

                    // Presence is only expected from a single user without leave; other cases get
                    // an empty (null, null) presence.
                    var userRequiredPresence = userIds.Length == 1 && item.LeaveType == null
                        ? Oblatix.CyveTor.Server.Controllers.WebSite.Shared.CustomWorkTimeSettingsHelper.GetRequiredPresenceForUser(userIds[0], requiredPresence, expectedPresenceByUser)
                        : new Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.RequiredPresence(null, null);

                    // The averages are recomputed here and turned into plain seconds with the day
                    // start shift applied, for the row's start and end fields.
                    var startTimeAverage = groupSummary.AverageStartTime(
                        summary => summary.DayInterval?.Start,
                        dayStartShift).Value.ToTimeSpanSeconds();
                    var startTimeSeconds = Oblatix.CyveTor.Server.Settings.WorkTimeSettingsExtensions.StartTimeSpanToSecondsWithDayStartShift((TimeSpan)startTimeAverage, dayStartShift);

                    var endTimeAverage = groupSummary.AverageEndTime(
                        summary => summary.DayInterval?.End,
                        dayStartShift).Value.ToTimeSpanSeconds();
                    var endTimeSeconds = Oblatix.CyveTor.Server.Settings.WorkTimeSettingsExtensions.EndTimeSpanToSecondsWithDayStartShift((TimeSpan)endTimeAverage, dayStartShift);

                    item.StartTime = startTimeSeconds;
                    item.EndTime = endTimeSeconds;

                    // Active time is averaged over the summaries of the day with active time, as
                    // the start and end times are.
                    item.AverageActiveTime = (int)groupSummary.Where(summary => summary.ActiveTime > Oblatix.CyveTor.Shared.Time.TimeSpanSeconds.Zero).Average(summary => (long)summary.ActiveTime);

                    item.ExpectedStartTime = userRequiredPresence.FromTotalSeconds;
                    item.ExpectedEndTime = userRequiredPresence.ToTotalSeconds;

                    return item;
                }
            )
            .OrderBy(a => a.Date)
            .ToArray();

        var header = StartEndDetailsHeader.CreateFromResult(
            dayStartShift,
            requiredPresence, expectedUserWorkInSeconds, userIds, expectedDurationByUser,
            expectedPresenceByUser,
            groupedDayWorkSummaries
        );

        return new StartEndDetails { Header = header, Items = items };
    }
}
