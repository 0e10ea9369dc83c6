namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.PersonalReports;

/// <summary>
/// The dates of the current range the user arrived late or left early.
/// </summary>
public sealed record PersonalReportStartEndViolations(List<DateOnly> ArrivedLate, List<DateOnly> LeftEarly);
