/*
 * How a day counts: workday, weekend, work-free day or additional workday.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;

public enum DayWorkType
{
    WorkDay,
    Weekend,
    WorkFreeDay,
    AdditionalWorkDay,
}
