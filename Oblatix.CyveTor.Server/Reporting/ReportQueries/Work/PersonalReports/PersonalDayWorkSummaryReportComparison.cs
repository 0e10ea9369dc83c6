/*
 * Holds one comparison record for the current range and one for the previous range, side by side.
 */
namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.PersonalReports;

public record PersonalDayWorkSummaryReportComparison(PersonalDayWorkSummaryReportComparisonRange CurrentComparisonRange,
                                                     PersonalDayWorkSummaryReportComparisonRange PreviousComparisonRange);
