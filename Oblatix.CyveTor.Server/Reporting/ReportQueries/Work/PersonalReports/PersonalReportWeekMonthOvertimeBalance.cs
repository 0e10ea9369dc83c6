using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.PersonalReports;

/// <summary>
/// Overtime from the start of this week and of this month to yesterday.
/// </summary>
public sealed record PersonalReportWeekMonthOvertimeBalance(TimeSpanSeconds Week, TimeSpanSeconds Month);
