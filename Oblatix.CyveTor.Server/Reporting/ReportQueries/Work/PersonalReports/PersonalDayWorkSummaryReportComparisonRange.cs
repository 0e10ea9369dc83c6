using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.PersonalReports;

/// <summary>
/// One range's overtime (days before today), active share of the day durations, late and early
/// days, work-time violations and worked, leave and missing work days.
/// </summary>
public sealed record PersonalDayWorkSummaryReportComparisonRange(TimeSpanSeconds Overtime, int WorkPercentage,
    PersonalReportComparisonStartEndViolations StartEndViolations, int WorkTimeViolationCount, PersonalReportWorkStatusSingle WorkStatus);
