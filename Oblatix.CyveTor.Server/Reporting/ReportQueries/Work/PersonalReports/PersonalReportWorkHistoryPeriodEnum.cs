/*
 * The period lengths, week or month, that a work history can group by.
 */
namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.PersonalReports;

public enum PersonalReportWorkHistoryPeriodEnum
{
    Week,
    Month,
}
