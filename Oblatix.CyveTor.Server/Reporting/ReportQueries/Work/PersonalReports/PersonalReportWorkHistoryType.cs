/*
 * The statuses a work history day is sorted into for the personal report.
 */
namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.PersonalReports;

public enum PersonalReportWorkHistoryType
{
    NoStatus,
    Leave,
    NotInsideFirstActiveTime,
    ExpectedWorktimeAchieved,
    ExpectedWorktimeNotAchieved,
    Unknown,
}
