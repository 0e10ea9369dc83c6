/*
 * Counts of worked, leave and missing days for a personal report.
 */
namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.PersonalReports;

public sealed record PersonalReportWorkStatusSingle(int WorkedDays, int LeaveDays, int MissingDays);
