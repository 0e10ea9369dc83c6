/*
 * Names four schedule frequencies, daily to yearly, numbered 0 to 3.
 */
namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

public enum ScheduleFrequency
{
    Daily,
    Weekly,
    Monthly,
    Yearly
}
