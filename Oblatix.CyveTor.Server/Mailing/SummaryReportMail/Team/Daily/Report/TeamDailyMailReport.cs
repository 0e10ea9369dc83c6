/*
 * Builds the data sections of a team's daily summary mail from data that is already loaded:
 * today's team figures against the previous work day, the top categories of both days, per-user
 * lists of statuses, violations and upcoming leave, and the three users with the most recorded
 * productivity time today. Every input is held in a read-only field and nothing is loaded here, so
 * the public methods can be called in any order and more than once. Each per-day view is made by
 * filtering the shared arrays by date, so the same helpers serve both today and the optional
 * previous work day.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.ProductivityAndCategories;
using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;
using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports.Productivity;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;
using Oblatix.CyveTor.Server.Workplaces;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.Mailing.SummaryReportMail.Team.Daily.Report
{
    /// <summary>
    /// A user id with no display name is left out of every per-user list, but that user's data
    /// still counts in the team-wide day totals and category shares.
    /// </summary>
    public class TeamDailyMailReport(
        IReadOnlyDictionary<int, DayWorkSummary[]> dayWorkSummariesByUserId,
        IReadOnlyDictionary<int, string> displayNamesByUserId,
        Leave[] leaves,
        DateOnly today,
        DateOnly? previousWorkDay,
        ITranslation translation,
        DayWorkplaceSummary[] dayWorkplaceSummaries,
        UserHourGroupTime<ProductivityType>[] productivityTimes,
        UserHourGroupTime<int>[] categoryTimes,
        IReadOnlyList<CategoryModel> categories,
        int[] categoryOrder,
        IGlobalAppSettingsSnapshot snapshot)
    {
        #region Fields

        private readonly IReadOnlyDictionary<int, DayWorkSummary[]> _dayWorkSummariesByUserId = dayWorkSummariesByUserId;
        private readonly IReadOnlyDictionary<int, string> _displayNamesByUserId = displayNamesByUserId;
        private readonly Leave[] _leaves = leaves;
        private readonly DateOnly _today = today;
        /// <summary>
        /// Null when there is no previous work day, and every comparison then carries null for that
        /// side.
        /// </summary>
        private readonly DateOnly? _previousWorkDay = previousWorkDay;
        private readonly ITranslation _translation = translation;
        private readonly DayWorkplaceSummary[] _dayWorkplaceSummaries = dayWorkplaceSummaries;
        private readonly UserHourGroupTime<ProductivityType>[] _productivityTimes = productivityTimes;
        private readonly UserHourGroupTime<int>[] _categoryTimes = categoryTimes;
        private readonly IReadOnlyList<CategoryModel> _categories = categories;
        private readonly int[] _categoryOrder = categoryOrder;
        private readonly IGlobalAppSettingsSnapshot _snapshot = snapshot;

        #endregion

        #region Public Members

        /// <summary>
        /// Returns today's team figures paired with the previous work day's, or with null when no
        /// previous work day is set.
        /// </summary>
        public TeamReportTeamDailyComparison GetTeamComparisonDay()
        {
            var currentDay = GetComparisonDataForDay(_today);
            var previousDay = _previousWorkDay.HasValue ? GetComparisonDataForDay(_previousWorkDay.Value) : null;

            return new(currentDay, previousDay);
        }

        /// <summary>
        /// Either side may be null when the chart model yields no data for that day, so a
        /// comparison can hold only one day.
        /// </summary>
        public TeamReportDayCategoriesComparison? GetCategoriesComparison()
        {
            var currentDayCategories = GetTopCategoriesForDay(_today);
            var previousDayCategories = _previousWorkDay.HasValue ? GetTopCategoriesForDay(_previousWorkDay.Value) : null;

            if (currentDayCategories is null && previousDayCategories is null)
            {
                // Note: this should never happen as there should always bedata for atleast the current day + if it does we don't need to show a comparison.
                return null;
            }

            return new TeamReportDayCategoriesComparison(currentDayCategories, previousDayCategories);
        }

        private TeamReportIntervalCategory[]? GetTopCategoriesForDay(DateOnly day)
        {
            var dayCategoryTimes = _categoryTimes.Where(categoryTime => categoryTime.Date == day).ToArray();

            var chartData = CategoriesDonutChartModel.Create(dayCategoryTimes, _categories, _categoryOrder, _translation, _snapshot.GetDisplayDecimalSeparator(), _snapshot.GetDisplayStatisticsTimeSpanFormat());

            // Keeps at most three categories with a positive share, largest first, so a category
            // at zero percent is dropped even when fewer than three remain.
            var topValues = chartData?.Values.Where(v => v.Percent > 0).OrderByDescending(v => v.Percent).Take(3);

            // Shares are converted to whole percents with Convert.ToInt32, and the result is null
            // when the chart model returns null for the day's times.
            return topValues?.Select(v => new TeamReportIntervalCategory(v.Name, v.Color, Convert.ToInt32(v.Percent))).ToArray();
        }

        public TeamDailyReport GetTeamReportSummary()
        {
            var upcomingLeaves = new List<TeamReportUserLeave>();
            var userWorkStatuses = new List<TeamReportUserWorkStatus>();
            var startEndViolations = new List<TeamReportUserStartEndViolation>();
            var workTimeViolations = new List<TeamReportUserWorkTimeViolations>();

            // Keeps each user's single summary dated today; SingleOrDefault throws if a user has
            // two of them, and a user with none is left out of this whole summary.
            var todayDayWorkSummaries = _dayWorkSummariesByUserId.Where(pair => pair.Value.Any(summary => summary.Date == _today)).Select(pair => new KeyValuePair<int, DayWorkSummary?>(pair.Key, pair.Value.SingleOrDefault(summary => summary.Date == _today))).Where(pair => pair.Value != null).ToDictionary();

            foreach (var (userId, dayWorkSummary) in todayDayWorkSummaries)
            {
                // A user without a display name is skipped for every list, not only for the capped
                // ones.
                if (!_displayNamesByUserId.TryGetValue(userId, out var displayName))
                {
                    continue;
                }

                // Statuses are capped at three and come from the first users in dictionary
                // enumeration order that produce one, not from any ranking.
                if (userWorkStatuses.Count < 3)
                {
                    var userWorkStatus = GetUserWorkStatus(displayName, dayWorkSummary!);

                    if (userWorkStatus != null)
                    {
                        userWorkStatuses.Add(userWorkStatus);
                    }
                }

                var workTimeViolation = GetWorkTimeViolation(displayName, dayWorkSummary!);

                if (workTimeViolation != null)
                {
                    workTimeViolations.Add(workTimeViolation);
                }

                var startEndViolation = GetStartEndViolation(displayName, dayWorkSummary!);

                if (startEndViolation != null)
                {
                    startEndViolations.Add(startEndViolation);
                }

                // The leave cap is checked last so that, once three leaves are found, later users
                // still add their violations.
                if (upcomingLeaves.Count >= 3)
                {
                    continue;
                }

                var upcomingLeave = GetUpcomingLeave(userId, displayName);

                if (upcomingLeave != null)
                {
                    upcomingLeaves.Add(upcomingLeave);
                }
            }

            return new TeamDailyReport(
                UpcomingLeaves: [.. upcomingLeaves],
                WorkStatuses: [.. userWorkStatuses],
                WorkTimeViolations: [.. workTimeViolations.OrderBy(violation => violation.Difference)],
                StartEndViolations: [.. startEndViolations.OrderBy(violation => violation.LateArrival).ThenBy(violation => violation.EarlyLeave)]);
        }

        private TeamReportUserWorkStatus? GetUserWorkStatus(string displayName, DayWorkSummary dayWorkSummary)
        {
            // A user who is due at work with zero work time gets a null leave type and a true flag
            // before any leave type is looked at, even if one is set.
            if (dayWorkSummary.ShouldBeAtWork)
            {
                if (dayWorkSummary.WorkTime == TimeSpanSeconds.Zero)
                {
                    return new TeamReportUserWorkStatus(displayName, null, true);
                }
            }

            if (dayWorkSummary.LeaveType != null)
            {
                // Has leaveOfAbsence
                return new TeamReportUserWorkStatus(displayName, dayWorkSummary.LeaveType, false);
            }

            // A user who worked, or was not due at work and has no leave, yields no status.
            return null;
        }

        private TeamReportTeamDailyComparisonDay GetComparisonDataForDay(DateOnly day)
        {
            // Takes every user's summary for the day, including users without a display name.
            var dayWorkTimes = _dayWorkSummariesByUserId.Values.SelectMany(summaries => summaries).Where(summary => summary.Date == day).ToArray();
            var dayProductivityTimes = _productivityTimes.Where(time => time.Date == day).ToArray();

            var dayWorkplaceGroups = _dayWorkplaceSummaries?.Where(workplace => workplace.Date == day).ToArray();

            // Sums all productivity time for the day in whole seconds, which becomes the
            // denominator of the productive share.
            var dayProductiveTime = dayProductivityTimes.Sum(time => (int)(long)time.TotalTime);

            // The selector sums only the productive part, which is scaled to a percent; for
            // example 5400 productive seconds out of 7200 gives 75. A zero total gives 0 instead
            // of dividing by zero.
            var dayProductivityPercentage = dayProductiveTime == 0 ? 0 : Convert.ToInt32((decimal)(long)dayProductivityTimes.MustNotBeNull("periodProductivityTimes").SumProductivityTimes((productive, _) => productive) * 100 / dayProductiveTime);

            var dayOvertimeTotal = dayWorkTimes.Sum(summary => summary.Overtime);
            var dayWorkTimeTotal = dayWorkTimes.Sum(summary => summary.WorkTime);
            var dayExpectedWorkTimeTotal = dayWorkTimes.Sum(summary => summary.ExpectedWorkTime);

            var dayOfficeTime = dayWorkplaceGroups?.Sum(workplace => workplace.Office?.ActiveTime) ?? TimeSpanSeconds.Zero;
            var dayRemoteTime = dayWorkplaceGroups?.Sum(workplace => workplace.Remote?.ActiveTime) ?? TimeSpanSeconds.Zero;

            var dayWorkplacesTotalTime = dayOfficeTime + dayRemoteTime;

            // Office and remote shares are each a percent of their combined active time, so 10800
            // office seconds and 3600 remote seconds give 75 and 25; with no workplace time at all
            // the comparison is null.
            var dayWorkplaceComparison = dayWorkplacesTotalTime == TimeSpanSeconds.Zero ? null : new TeamReportTeamComparisonPeriodWorkplace(Convert.ToInt32((decimal)(long)dayOfficeTime * 100 / (int)(long)dayWorkplacesTotalTime), Convert.ToInt32((decimal)(long)dayRemoteTime * 100 / (int)(long)dayWorkplacesTotalTime));

            var totalHours = dayWorkTimes.Sum(summary => (decimal)summary.DayDuration.TotalHours);

            // The active share is summed active hours over summed day-duration hours, so 6 active
            // hours across 8 hours of day duration gives 75; with no day duration it is 0.
            var dayActiveTimeTotal = totalHours == 0 ? 0 : Convert.ToInt32((decimal)dayWorkTimes.Sum(summary => summary.ActiveTime).TotalHours * 100 / totalHours);

            // The fourth value only says whether any expected work time exists for the day.
            return new TeamReportTeamDailyComparisonDay(dayProductivityPercentage, dayOvertimeTotal, dayWorkTimeTotal, dayExpectedWorkTimeTotal > TimeSpanSeconds.Zero, dayWorkplaceComparison, dayActiveTimeTotal);
        }

        /// <summary>
        /// Ranks today's users by the sum of their TotalTime entries and keeps the top three names.
        /// Users without a display name are filtered out before grouping, so the final dictionary
        /// lookup cannot fail.
        /// </summary>
        public TeamReportUserEfficiency[] GetTop3ProductiveUsers() =>
            _productivityTimes
                .Where(time => time.Date == _today && _displayNamesByUserId.ContainsKey(time.UserId))
                .GroupBy(time => time.UserId)
                .Select(group => new
                {
                    UserId = group.Key,
                    ProductiveTime = group.Sum(time => time.TotalTime)
                })
                .OrderByDescending(user => user.ProductiveTime)
                .Take(3)
                .Select(user => new TeamReportUserEfficiency(_displayNamesByUserId[user.UserId]))
                .ToArray();

        private TeamReportUserWorkTimeViolations? GetWorkTimeViolation(string displayName, DayWorkSummary dayWorkSummary)
        {
            // Only the summary's OvertimeViolation flag decides this, and the three times are
            // passed on unchanged.
            if (!dayWorkSummary.OvertimeViolation)
            {
                return null;
            }

            return new TeamReportUserWorkTimeViolations(displayName, dayWorkSummary.WorkTime, dayWorkSummary.ExpectedWorkTime, dayWorkSummary.Overtime);
        }

        private TeamReportUserStartEndViolation? GetStartEndViolation(string displayName, DayWorkSummary dayWorkSummary)
        {
            // Returns null unless the user arrived late or left early.
            if (dayWorkSummary != null && !dayWorkSummary.ArrivedLate && !dayWorkSummary.LeftEarly)
            {
                return null;
            }

            // A late arrival reports the day's start and an early leave reports its end. The other
            // side stays null, and both values are read null-conditionally from DayInterval.
            return new TeamReportUserStartEndViolation(displayName, dayWorkSummary.ArrivedLate ? (TimeOnlyMinutes?)dayWorkSummary.DayInterval?.Start : null, dayWorkSummary.LeftEarly ? (TimeOnlyMinutes?)dayWorkSummary.DayInterval?.End : null);
        }

        private TeamReportUserLeave? GetUpcomingLeave(int userId, string displayName)
        {
            if (!_dayWorkSummariesByUserId.TryGetValue(userId, out var userDayWorkSummaries))
            {
                return null;
            }

            // SingleOrDefault throws if the user has more than one summary dated today.
            var todayDayWorkSummary = userDayWorkSummaries.SingleOrDefault(summary => summary.Date == _today);

            // If the user is on leave today, the next leave day is the first later day with leave
            // that no leave already running today covers, so that leave is not reported again;
            // otherwise it is the first later day with any leave.
            var nextLeaveDaySummary = todayDayWorkSummary?.LeaveType == null ? userDayWorkSummaries.FirstOrDefault(summary => summary.Date > _today && summary.LeaveType != null) : userDayWorkSummaries.FirstOrDefault(summary => summary.Date > _today && summary.LeaveType != null && !_leaves.Any(l => l.UserId == userId && l.From <= _today && l.To >= summary.Date));

            // For example, a user on leave from Monday to Wednesday with a further leave on
            // Friday: today's leave covers Tuesday and Wednesday, so Friday is the day found.
            if (nextLeaveDaySummary == null)
            {
                return null;
            }

            // The leave must start exactly on the found day. If no leave of this user starts
            // there, nothing is reported, and SingleOrDefault throws if two of the user's leaves
            // start on that day.
            var leave = _leaves.SingleOrDefault(l => l.From == nextLeaveDaySummary.Date && l.UserId == userId);

            if (leave == null)
            {
                return null;
            }

            // Both dates use the "D" long date pattern of the current culture and are joined by a
            // dash.
            return new TeamReportUserLeave(displayName, leave.From.ToString("D") + " - " + leave.To.ToString("D"));
        }

        #endregion
    }
}
