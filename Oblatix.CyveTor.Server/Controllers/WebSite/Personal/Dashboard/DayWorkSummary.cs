/*
 * Builds per-day work summaries for a dashboard. CreateGrouped turns activity timelines into work
 * timelines, groups them, joins each group's times and passes them to CreateMany. CreateMany
 * splits active, tagged and computer-usage intervals by shifted day, optionally trims them to the
 * requested hours, and calls Create for every date in the range. Create decides whether the day is
 * a working day, derives expected time and required presence, and computes work, away and untagged
 * time. The record's computed properties then flag lateness, early leaving and shortfalls from
 * those stored values.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;

/// <summary>
/// One day's inputs and derived results; all intervals are times of day within the day as shifted
/// by DayStartShift.
/// </summary>
public record DayWorkSummary(
    DateOnly Date,
    WorkDayWithName? WorkFreeDay,
    WorkDayWithName? AdditionalWorkDay,
    LeaveType? LeaveType,
    bool IsAfterFirstActivityTime,
    TimeSpanSeconds WorkTime,
    bool ShouldBeAtWork,
    TimeSpanSeconds ExpectedWorkTime,
    TimeSpanSeconds UntaggedTime,
    TimeSpanSeconds ComputerUsageDayDuration,
    TimeSpanSeconds AwayTime,
    TimeOnlyInterval? RequiredPresence,
    TimeOnlyInterval[] ActiveTimes,
    TimeOnlyInterval[] TaggedTimes,
    TimeOnlyInterval? DayInterval
)
{
    /// <summary>
    /// Computed once when the record is built; a with-expression copies this field rather than
    /// recomputing it from a replaced ActiveTimes.
    /// </summary>
    private readonly TimeSpanSeconds activeTime = GetActiveTime(ActiveTimes);

    public TimeSpanSeconds ActiveTime => activeTime;

    public bool IsWeekend => this.Date.IsWeekend();

    /// <summary>
    /// An additional work day on the same date overrides a work-free day.
    /// </summary>
    public bool IsWorkFreeDay => this.AdditionalWorkDay == null && this.WorkFreeDay != null;

    /// <summary>
    /// Can be negative: 7h of work against 8h expected gives -1h.
    /// </summary>
    public TimeSpanSeconds Overtime => WorkTime - ExpectedWorkTime;

    public TimeSpanSeconds DayDuration => GetDuration(DayInterval);

    /// <summary>
    /// RequiredPresence is null on half-day leave and on days that are not working days, so those
    /// days never count as late or early.
    /// </summary>
    public bool ArrivedLate =>
        ShouldBeAtWork && RequiredPresence != null && DayInterval != null &&
        RequiredPresence.Start < DayInterval.Start;

    public bool LeftEarly =>
        ShouldBeAtWork && RequiredPresence != null && DayInterval != null &&
        RequiredPresence.End > DayInterval.End;

    /// <summary>
    /// Compares against ActiveTime, not WorkTime, so it ignores the ActiveTimeSource setting.
    /// </summary>
    public bool WorkTimeViolation => ShouldBeAtWork && ExpectedWorkTime > ActiveTime;

    /// <summary>
    /// DayInterval is non-null only when the day has active intervals, so a day with no activity
    /// never sets this.
    /// </summary>
    public bool OvertimeViolation => WorkTimeViolation && DayInterval != null;

    public static DayWorkSummary Create(
        DateOnly date,
        WorkDayWithName? workFreeDay,
        WorkDayWithName? additionalWorkDay,
        LeaveDay? leaveDay,
        bool isAfterFirstActivityTime,
        bool isBeforeLastActivityTime,
        bool isUserArchived,
        TimeSpanSeconds expectedWorkDayWorkTime,
        TimeOnlyInterval? workDayRequiredPresence,
        ActiveTimeSource activeTimeSource,
        DayStartShift dayStartShift,
        TimeOnlyInterval[] activeTimes,
        TimeOnlyInterval[] taggedTimes,
        TimeOnlyInterval[] computerUsageActiveTimes
    )
    {
        var isHalfDay = leaveDay?.DayFractionType == DayFractionType.HalfDay;

        // A day counts as a working day only when all of these hold. There is no leave or only
        // half-day leave. It is an additional work day, or a weekday that is not work-free. It is
        // on or after the first activity date. The user is not archived, or the date is not after
        // the last activity date. For example, an archived user's dates after their last activity
        // get zero expected time.
        var calculateExpectedWorkTime =
            (leaveDay == null || isHalfDay) &&
            (additionalWorkDay != null || (workFreeDay == null && !date.IsWeekend())) &&
            isAfterFirstActivityTime &&
            (isBeforeLastActivityTime || !isUserArchived);

        // A half day scales the full-day seconds and floors the result; with a fraction of 0.5,
        // 28800 s becomes 14400 s.
        var expectedWorkTime = !calculateExpectedWorkTime ? TimeSpanSeconds.Zero :
            isHalfDay ? TimeSpanSeconds.FromSeconds(
                    (int)Math.Floor((int)expectedWorkDayWorkTime * leaveDay!.DayFractionType.ToDayFractionValue())
                ) :
            expectedWorkDayWorkTime;

        // Half-day leave keeps a reduced expected time but drops the presence window entirely.
        var requiredPresence = calculateExpectedWorkTime ? isHalfDay ? null : workDayRequiredPresence : null;

        var activeTime = GetActiveTime(activeTimes);
        // The span runs from the first interval's start to the last interval's end, so it depends
        // on the order of activeTimes.
        var dayInterval = GetDayInterval(activeTimes, dayStartShift);
        var workTime = GetWorkTime(activeTimeSource, dayInterval, activeTime);
        // Away time is the span minus active time, i.e. the gaps between active intervals.
        var awayTime = GetAwayTime(dayInterval, activeTime);
        var computerUsageActiveDayInterval = GetDurationInterval(computerUsageActiveTimes);

        var computerUsageDayDuration = GetDuration(computerUsageActiveDayInterval);

        TimeSpanSeconds untaggedTime;

        // Without any computer usage there is nothing to be untagged.
        if (computerUsageActiveDayInterval == null)
        {
            untaggedTime = TimeSpanSeconds.Zero;
        }
        else
        {
            // Tagged intervals are clipped to the computer-usage span before summing. If usage
            // spans 09:00–17:00 (8h) and the overlap of a tag with it is 09:00–12:00 (3h),
            // untagged time is 5h.
            var taggedTimeInsideComputerUsageInterval = taggedTimes
                .Select(tt => tt.Intersect(computerUsageActiveDayInterval, dayStartShift))
                .Where(i => i != null)
                .Cast<TimeOnlyInterval>()
                .Sum(i => GetDuration(i.Start, i.End));

            untaggedTime = computerUsageDayDuration - taggedTimeInsideComputerUsageInterval;
        }

        // Only the leave type is kept from the leave day, and ShouldBeAtWork receives the
        // working-day decision.
        return new DayWorkSummary(
            date,
            workFreeDay,
            additionalWorkDay,
            leaveDay?.LeaveType,
            isAfterFirstActivityTime,
            workTime,
            calculateExpectedWorkTime,
            expectedWorkTime,
            untaggedTime,
            computerUsageDayDuration,
            awayTime,
            requiredPresence,
            activeTimes,
            taggedTimes,
            dayInterval
        );
    }

    public static IEnumerable<DayWorkSummary> CreateMany(
        WorkTimelineTimes timelineTimes,
        DateOnly from,
        DateOnly to,
        bool isUserArchived,
        WorkSettings workSettings,
        TimeOnlyHoursInterval? hoursOfDay)
    {
        // Each source is keyed by shifted day so every date below can look up its own intervals.
        var activeTimesByDay = timelineTimes.ActiveTimes
            .GetTimeIntervalsByShiftedDay(workSettings.DayStartShift)
            .ToDictionary(kv => kv.Key, kv => kv.Value);

        var taggedTimesByDay = timelineTimes.TaggedTimes
            .GetTimeIntervalsByShiftedDay(workSettings.DayStartShift)
            .ToDictionary(kv => kv.Key, kv => kv.Value);

        var computerUsageActiveTimesByDay = timelineTimes.ComputerUsageActiveTimes
            .GetTimeIntervalsByShiftedDay(workSettings.DayStartShift)
            .ToDictionary(kv => kv.Key, kv => kv.Value);


        // The query is lazy; each date with no recorded intervals still gets a summary built from
        // empty arrays.
        return from
            .Through(to)
            .Select(date => new
            {
                Date = date,
                WorkFreeDay = workSettings.WorkFreeDays.GetValueOrDefault(date),
                AdditionalWorkDay = workSettings.AdditionalWorkDays.GetValueOrDefault(date),
                LeaveDay = workSettings.Leaves.GetValueOrDefault(date),
                ActiveTimes = TrimByHoursOfDay(
                    activeTimesByDay.GetValueOrDefault(date),
                    hoursOfDay,
                    workSettings.DayStartShift
                ),
                TaggedTimes = TrimByHoursOfDay(
                    taggedTimesByDay.GetValueOrDefault(date),
                    hoursOfDay,
                    workSettings.DayStartShift
                ),
                ComputerUsageActiveTimes = TrimByHoursOfDay(
                    computerUsageActiveTimesByDay.GetValueOrDefault(date),
                    hoursOfDay,
                    workSettings.DayStartShift
                ),
                IsAfterFirstActivityTime = date >= timelineTimes.FirstActivityStartDate,
                IsBeforeLastActivityTime = date <= timelineTimes.LastActivityEndDate
            })
            .Select(x => Create(
                x.Date,
                x.WorkFreeDay,
                x.AdditionalWorkDay,
                x.LeaveDay,
                x.IsAfterFirstActivityTime,
                x.IsBeforeLastActivityTime,
                isUserArchived,
                workSettings.ExpectedWorkDayWorkTime,
                workSettings.WorkDayRequiredPresence,
                workSettings.ActiveTimeSource,
                workSettings.DayStartShift,
                x.ActiveTimes,
                x.TaggedTimes,
                x.ComputerUsageActiveTimes
            ));
    }

    public static Dictionary<TGroup, DayWorkSummary[]> CreateGrouped<TGroup>(
        DayWorkSummaryCreateGroupedParameters<TGroup> parameters)
    {
        var workSettingsByUserId =
            WorkSettings.CreateByUserId(parameters.WorkSettingsByUserIdParameters);

        // Each timeline is built with its owner's day start shift. Each group's times are joined
        // and summarised with the settings and archived flag of the user the group key maps to.
        return parameters.ActivityTimeTimelines
            .Select(t => WorkTimeline.Create(
                t,
                workSettingsByUserId[t.OwnerId].DayStartShift,
                parameters.ActiveTimeSettings
            ))
            .GroupBy(parameters.Grouping.GetGroup)
            .ToDictionary(
                g => g.Key,
                g => CreateMany(g
                            .Select(t => t.Times)
                            .ToArray()
                            .JoinTimes(),
                        parameters.From,
                        parameters.To,
                        parameters.ArchivedUserIds.Contains(parameters.Grouping.GetUserId(g.Key)),
                        workSettingsByUserId[parameters.Grouping.GetUserId(g.Key)],
                        parameters.HoursOfDay
                    )
                    .ToArray()
            );
    }

    public static TimeOnlyInterval? GetDayInterval(
        TimeOnlyInterval[] activeTimes,
        DayStartShift dayStartShift
    )
    {
        return GetDurationInterval(activeTimes);
    }

    public static TimeSpanSeconds GetWorkTime(
        ActiveTimeSource activeTimeSource,
        TimeOnlyInterval? dayInterval,
        TimeSpanSeconds activeTime
    )
    {
        // DayInterval counts the whole span from first to last activity, gaps included; any other
        // source uses the summed active intervals.
        switch (activeTimeSource)
        {
            case ActiveTimeSource.DayInterval:
                return GetDuration(dayInterval);
            default:
                return activeTime;
        }
    }

    public static TimeSpanSeconds GetActiveTime(TimeOnlyInterval[] activeTimes)
    {
        return activeTimes.Sum(i => GetDuration(i.Start, i.End));
    }

    public static TimeSpanSeconds GetAwayTime(TimeOnlyInterval? dayInterval, TimeSpanSeconds activeTime)
    {
        // With no activity both the span and the active time are zero, so away time is zero.
        var dayTime = GetDuration(dayInterval);
        var awayTime = dayTime - activeTime;

        return awayTime;
    }

    private static TimeSpanSeconds GetDuration(TimeOnlyInterval? interval)
    {
        return interval != null ? GetDuration(interval.Start, interval.End) : TimeSpanSeconds.Zero;
    }

    private static TimeSpanSeconds GetDuration(TimeOnlySeconds start, TimeOnlySeconds end)
    {
        // Equal start and end is read as a full 24-hour interval, e.g. 00:00–00:00, not zero.
        if (end == start)
        {
            return new TimeSpanSeconds(TimeOnlySeconds.SecondsInDay);
        }
        // An end before the start wraps past midnight: TimeOnlySeconds subtraction counts forward
        // from the start to the end.
        return end - start;
    }

    private static TimeOnlyInterval[] TrimByHoursOfDay(
        TimeOnlyInterval[]? intervals,
        TimeOnlyHoursInterval? hoursOfDay,
        DayStartShift dayStartShift)
    {
        // A date missing from the by-day dictionary yields an empty array, so callers never see
        // null.
        if (intervals == null)
        {
            return [];
        }

        return hoursOfDay == null
            ? intervals
            : TrimTimeByHoursOfDay(intervals, hoursOfDay, dayStartShift).ToArray();
    }

    private static IEnumerable<TimeOnlyInterval> TrimTimeByHoursOfDay(
        TimeOnlyInterval[] activeTimes,
        TimeOnlyHoursInterval hoursOfDay,
        DayStartShift dayStartShift)
    {
        // Each interval is intersected with the hours of day; intervals with no overlap are
        // dropped.
        return activeTimes
            .Select(activeTime => activeTime.Intersect(hoursOfDay, dayStartShift))
            .Where(trimmedTime => trimmedTime != null)
            .Cast<TimeOnlyInterval>();
    }

    private static TimeOnlyInterval? GetDurationInterval(TimeOnlyInterval[] times)
    {
        // An empty array gives null start and end, so the result is null.
        return GetDurationInterval(times.FirstOrDefault()?.Start, times.LastOrDefault()?.End);
    }

    private static TimeOnlyInterval? GetDurationInterval(TimeOnlySeconds? start, TimeOnlySeconds? end)
    {
        // Both ends must be present; a missing one yields no interval rather than a partial one.
        if (start is { } startValue && end is { } endValue)
        {
            return new TimeOnlyInterval(startValue, endValue);
        }
        return null;
    }
}
