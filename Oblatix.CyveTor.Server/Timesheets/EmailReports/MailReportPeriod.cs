/*
 * Names four report periods, daily to annual, numbered 0 to 3.
 */
namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

public enum MailReportPeriod
{
    Daily,
    Weekly,
    Monthly,
    Annual
}
