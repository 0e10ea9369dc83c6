/*
 * Work history from From to To, held three ways: per day, per week and per month.
 */
namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.PersonalReports;

public sealed record PersonalReportWorkHistory(DateOnly From, DateOnly To, PersonalReportWorkHistoryDay[] Days, PersonalReportWorkHistoryPeriod[] Weeks,
    PersonalReportWorkHistoryPeriod[] Months);
