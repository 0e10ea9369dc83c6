using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

/// <summary>
/// The team's summed work, expected work and overtime (days before today), and its workers'
/// missing and leave work days, in the current and the previous period.
/// </summary>
public sealed record TeamDashboardDayWorkSummaryPeriodicalComparisonModel(
    TimeSpanSeconds CurrentWorkTime, TimeSpanSeconds CurrentExpectedWorkTime, TimeSpanSeconds CurrentOvertime, int CurrentMissingDays, int CurrentLeaveDays,
    TimeSpanSeconds PreviousWorkTime, TimeSpanSeconds PreviousExpectedWorkTime, TimeSpanSeconds PreviousOvertime, int PreviousMissingDays, int PreviousLeaveDays);
