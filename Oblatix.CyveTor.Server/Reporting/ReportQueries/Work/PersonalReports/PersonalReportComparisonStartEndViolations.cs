/*
 * Two counts for a personal report: late arrivals and early departures.
 */
namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.PersonalReports;

public sealed record PersonalReportComparisonStartEndViolations(int ArrivedLateCount, int LeftEarlyCount);
