using Oblatix.CyveTor.Server.LeaveOfAbsence;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave;

/// <summary>
/// The work days a user's leaves of one type take.
/// </summary>
public sealed record LeaveByTypeTotalWorkDays(LeaveType LeaveType, decimal TotalWorkDays);
