/*
 * A day's attendance: no data, absent or active.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;

public enum AttendanceStatus
{
    NoData,
    Absent,
    Active,
}
