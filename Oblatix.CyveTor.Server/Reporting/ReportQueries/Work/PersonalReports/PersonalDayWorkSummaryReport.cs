/*
 * Turns one user's precomputed day summaries into the figures of a personal work report. The
 * constructor stores the day summaries, the current and previous date ranges, today's date and the
 * report settings, and every public method reads that shared state without changing it. The
 * comparison, violation and work-time methods filter the summaries to a date range. The history
 * methods build a window of three calendar months that ends with today's month and look up each
 * day's summary by date. The history days are then grouped into weekly and monthly periods.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Dashboard;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.WorkDay;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.PersonalReports;

public class PersonalDayWorkSummaryReport
{
    private readonly DateOnly _today;
    private readonly Interval<DateOnly> _currentRange;
    private readonly Interval<DateOnly> _previousRange;
    private readonly PersonalReportSettings _workSettings;
    /// <summary>
    /// This is the single data source for every query. The three-month methods look up each date in
    /// the window by its date, and GetTodayDaySummary needs exactly one entry for today.
    /// </summary>
    private readonly DayWorkSummary[] _dayWorkSummaries;
    private readonly ITranslation _translation;

    public PersonalDayWorkSummaryReport(
        DateOnly today,
        Interval<DateOnly> currentRange,
        Interval<DateOnly> previousRange,
        DayWorkSummary[] dayWorkSummaries,
        ITranslation translation,
        PersonalReportSettings workSettings
        )
    {
        _today = today;
        _currentRange = currentRange;
        _previousRange = previousRange;
        _dayWorkSummaries = dayWorkSummaries;
        _translation = translation;
        _workSettings = workSettings;
    }

    public PersonalReportLeave GetUpcomingUserLeave()
    {
        return PersonalReportHelper.GetUpcomingUserLeave(_dayWorkSummaries, _today, _translation);
    }

    public PersonalDayWorkSummaryReportComparison GetComparisonData()
    {
        var currentRangeComparison = GetComparisonDataForRange(_currentRange);
        var previousRangeComparison = GetComparisonDataForRange(_previousRange);

        return new PersonalDayWorkSummaryReportComparison(currentRangeComparison, previousRangeComparison);
    }

    private PersonalDayWorkSummaryReportComparisonRange GetComparisonDataForRange(Interval<DateOnly> range)
    {
        // Both range ends are inclusive, so a range whose start equals its end selects one day.
        var daysInRange = _dayWorkSummaries.Where(c => c.Date >= range.Start && c.Date <= range.End).ToArray();

        var totalWorkDuration = daysInRange.Sum(day => (decimal)day.DayDuration.TotalHours);
        // The result is active hours as a rounded whole percentage of the summed day duration. For
        // example, 6 active hours over an 8-hour duration gives 75. A zero total duration yields 0
        // instead of dividing by zero.
        var workPercentage = totalWorkDuration == 0 ? 0 : Convert.ToInt32((decimal)daysInRange.Sum(day => day.ActiveTime).TotalHours * 100 / totalWorkDuration);

        //calculate counters
        int workingDayWork = 0, workingDayLeave = 0, workingDayMissing = 0, countArrivedLate = 0, countLeftEarly = 0;
        int countWorkTimeViolation = 0;

        var overtime = TimeSpanSeconds.Zero;

        foreach (var day in daysInRange)
        {
            if (day.ArrivedLate)
                countArrivedLate++;

            if (day.LeftEarly)
                countLeftEarly++;

            if (day.ShouldBeAtWork && day.ActiveTime > TimeSpanSeconds.Zero)
                workingDayWork++;

            if (day.LeaveType is not null)
                workingDayLeave++;

            if (day.ShouldBeAtWork && day.ActiveTime == TimeSpanSeconds.Zero)
                workingDayMissing++;

            // Lateness, early leave and the work-status counters include every day in the range.
            // Work-time violations and overtime only count days before today, so today and any
            // later days add nothing to them.
            if (day.Date < _today)
            {
                if (day.WorkTimeViolation)
                {
                    countWorkTimeViolation++;
                }

                overtime += day.Overtime;
            }
        }

        var violationsModel = new PersonalReportComparisonStartEndViolations(countArrivedLate, countLeftEarly);
        var workStatusModel = new PersonalReportWorkStatusSingle(workingDayWork, workingDayLeave, workingDayMissing);

        return new PersonalDayWorkSummaryReportComparisonRange(overtime, workPercentage, violationsModel, countWorkTimeViolation, workStatusModel);
    }

    public PersonalReportStartEndViolations GetStartEndViolations()
    {
        var arrivedLate = new List<DateOnly>();
        var leftEarly = new List<DateOnly>();

        foreach (var day in _dayWorkSummaries
                     .Where(a => a.Date >= _currentRange.Start && a.Date <= _currentRange.End))
        {
            if (day.ArrivedLate)
                arrivedLate.Add(day.Date);

            if (day.LeftEarly)
                leftEarly.Add(day.Date);
        }

        return new PersonalReportStartEndViolations(arrivedLate, leftEarly);
    }

    public PersonalReportWorkTimeViolations GetWorkTimeViolations()
    {
        var workTime = TimeSpanSeconds.Zero;
        var expectedWorkTime = TimeSpanSeconds.Zero;

        foreach (var day in _dayWorkSummaries
                     .Where(a => a.Date >= _currentRange.Start && a.Date <= _currentRange.End))
        {
            workTime = workTime.Add(day.WorkTime);
            expectedWorkTime = expectedWorkTime.Add(day.ExpectedWorkTime);
        }

        // The balance is worked minus expected time, so it is negative when less was worked than
        // expected.
        return new PersonalReportWorkTimeViolations(workTime, expectedWorkTime, workTime - expectedWorkTime);
    }

    public PersonalReportUntaggedTime GetUntaggedTimeForLast3Months()
    {
        var last3Months = GetLast3MonthsInterval();

        // ToDictionary throws if two summaries share a date. The indexer below throws if any date
        // in the window has no summary.
        var daySummaryByDate = _dayWorkSummaries.ToDictionary(a => a.Date);

        var days = last3Months.Start.Through(last3Months.End)
            .Select(a => daySummaryByDate[a])
            .Select(ToUntaggedTimeDay)
            .ToArray();

        PersonalReportUntaggedTimeDay ToUntaggedTimeDay(DayWorkSummary a)
        {
            var workTypeModel = DayWorkTypeInfoModel.CreateFromSingleDay(a.WorkFreeDay, a.AdditionalWorkDay, a.IsWeekend);
            return new PersonalReportUntaggedTimeDay(a.Date, a.ComputerUsageDayDuration, a.UntaggedTime,
                    new DayWorkTypeInfoViewModel(workTypeModel.Type.ToDayWorkTypeModel(), workTypeModel.Name));
        }

        return new PersonalReportUntaggedTime(days, last3Months.Start, last3Months.End);
    }

    public PersonalReportWorkHistory GetWorkHistoryForTheLast3Months()
    {
        var last3Months = GetLast3MonthsInterval();

        var daySummaryByDate = _dayWorkSummaries.ToDictionary(a => a.Date);

        var from = last3Months.Start;
        // The window already ends on a month end, so to equals last3Months.End. Both bounds serve
        // to clip the weekly groups.
        var to = last3Months.End.MonthEnd();

        var workHistoryDays = last3Months.Start.Through(last3Months.End)
            .Select(a => daySummaryByDate[a])
            .Select(a => ToWorkHistoryDay(a, _workSettings.FirstActiveDate, _today))
            .ToArray();

        // Each day is keyed by its week's start and end, and those are clamped to the window. A
        // week that crosses the window's first day therefore becomes a shorter period that starts
        // on that day.
        var periodWeek = GetPeriodModels(workHistoryDays, PersonalReportWorkHistoryPeriodEnum.Week,
                    a => (
                        DateOnlyHelper.Max(a.Date.WeekStart(_workSettings.FirstDayOfWeek), from),
                        DateOnlyHelper.Min(a.Date.WeekEnd(_workSettings.FirstDayOfWeek), to)
                        ));

        var periodMonth = GetPeriodModels(workHistoryDays, PersonalReportWorkHistoryPeriodEnum.Month,
                    a => (a.Date.MonthStart(), a.Date.MonthEnd()));

        return new PersonalReportWorkHistory(from, to, workHistoryDays, periodWeek, periodMonth);
    }

    public DayWorkSummary GetTodayDaySummary()
    {
        // Single throws when today has no summary or more than one.
        return _dayWorkSummaries.Single(a => a.Date == _today);
    }

    public PersonalReportWeekMonthOvertimeBalance GetWeekMonthOvertimeBalance()
    {
        // Both sums run from the start of the current week or month up to yesterday, with today
        // excluded. The week start follows the configured first day of the week.
        var week = _dayWorkSummaries
                    .Where(a => a.Date >= _today.WeekStart(_workSettings.FirstDayOfWeek) && a.Date < _today)
                    .Sum(a => a.Overtime);

        var month = _dayWorkSummaries
                    .Where(a => a.Date >= _today.MonthStart() && a.Date < _today)
                    .Sum(a => a.Overtime);

        return new PersonalReportWeekMonthOvertimeBalance(week, month);
    }

    private PersonalReportWorkHistoryPeriod[] GetPeriodModels(PersonalReportWorkHistoryDay[] workHistoryDays,
        PersonalReportWorkHistoryPeriodEnum period, Func<PersonalReportWorkHistoryDay, (DateOnly Start, DateOnly End)> groupBy)
    {
        // Days are already in date order, and GroupBy keeps the order in which keys first appear,
        // so the periods come out in chronological order.
        return workHistoryDays.GroupBy(groupBy)
            .Select(a => CreateWorkHistoryPeriod(_today, period, _workSettings.ExpectedWorkTime.HasValue, a.Key.Start, a.Key.End, a))
            .ToArray();
    }

    private PersonalReportWorkHistoryPeriod CreateWorkHistoryPeriod(DateOnly today, PersonalReportWorkHistoryPeriodEnum period, bool isExpectedWorktimeDefined, DateOnly start, DateOnly end, IEnumerable<PersonalReportWorkHistoryDay> days)
    {
        var workTime = TimeSpanSeconds.Zero;
        var expectedWorkTime = TimeSpanSeconds.Zero;
        var overtime = TimeSpanSeconds.Zero;

        foreach (var day in days)
        {
            workTime += day.WorkTime;
            expectedWorkTime += day.ExpectedWorkTime;
            overtime += day.Overtime;
        }

        // A period that starts after today gets null. Otherwise the period counts as met when no
        // expected work time is configured, or when worked time reaches the expected time.
        bool? metExpectation = (start <= today) ? (!isExpectedWorktimeDefined || workTime >= expectedWorkTime) : null;

        return new PersonalReportWorkHistoryPeriod(period, start, end, workTime, expectedWorkTime, overtime, metExpectation);
    }

    private PersonalReportWorkHistoryDay ToWorkHistoryDay(DayWorkSummary a, DateOnly? firstActiveDateInclusive, DateOnly today)
    {
        var workTypeModel = DayWorkTypeInfoModel.CreateFromSingleDay(a.WorkFreeDay, a.AdditionalWorkDay, a.IsWeekend);

        return new PersonalReportWorkHistoryDay(
                    a.Date,
                    new DayWorkTypeInfoViewModel(workTypeModel.Type.ToDayWorkTypeModel(), workTypeModel.Name),
                    a.WorkTime,
                    a.ExpectedWorkTime,
                    a.Overtime,
                    firstActiveDateInclusive.HasValue && a.Date < firstActiveDateInclusive,
                    LeaveTypeWithTranslatedName.Create(a.LeaveType),
                    ToWorkHistoryType(a, today)
                    );
    }

    /// <summary>
    /// The checks run in order and the first match decides. Leave beats everything, so a future
    /// leave day is Leave, not NoStatus.
    /// </summary>
    private PersonalReportWorkHistoryType ToWorkHistoryType(DayWorkSummary a, DateOnly today)
    {
        if (a.LeaveType is not null)
            return PersonalReportWorkHistoryType.Leave;

        if (a.Date > today)
            return PersonalReportWorkHistoryType.NoStatus;

        if (!a.IsAfterFirstActivityTime)
            return PersonalReportWorkHistoryType.NotInsideFirstActiveTime;

        // On a weekend or work-free day without an additional work day, any worked time counts as
        // achieved, and no work gives NoStatus.
        if (a.AdditionalWorkDay is null && (a.IsWeekend || a.IsWorkFreeDay))
        {
            if (a.WorkTime > TimeSpanSeconds.Zero)
                return PersonalReportWorkHistoryType.ExpectedWorktimeAchieved;

            return PersonalReportWorkHistoryType.NoStatus;
        }

        if (a.ShouldBeAtWork)
        {
            // A scheduled day with no recorded work is Unknown rather than not achieved.
            if (a.WorkTime == TimeSpanSeconds.Zero)
                return PersonalReportWorkHistoryType.Unknown;

            if (a.Overtime >= TimeSpanSeconds.Zero)
                return PersonalReportWorkHistoryType.ExpectedWorktimeAchieved;

            if (a.Overtime < TimeSpanSeconds.Zero)
                return PersonalReportWorkHistoryType.ExpectedWorktimeNotAchieved;
        }

        // This is reached for past, non-leave working days that ShouldBeAtWork does not flag.
        return PersonalReportWorkHistoryType.NoStatus;
    }

    private Interval<DateOnly> GetLast3MonthsInterval()
    {
        // The window takes today's month end, steps back two months and snaps to that month's
        // start. With today in any day of month M, the window runs from the first day of month M-2
        // to the last day of month M. Starting from the month end lets AddMonths clamp day numbers
        // before MonthStart resets them.
        return Interval.Create(_today.MonthEnd().AddMonths(-2).MonthStart(), _today.MonthEnd());
    }
}
