using Oblatix.CyveTor.Server.LeaveOfAbsence;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;

/// <summary>
/// A leave type and the people on it that day.
/// </summary>
public sealed record LeaveTypeWithUsernames(LeaveType Type, string[] Usernames);
