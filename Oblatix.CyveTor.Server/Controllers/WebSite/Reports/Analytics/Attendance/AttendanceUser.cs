namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;

/// <summary>
/// A person's (or group's) attendance on one day.
/// </summary>
public sealed record AttendanceUser(string Name, AttendanceStatus AttendanceStatus, bool DidHitMinTime, bool Ended);
