namespace Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;

/// <summary>
/// A user's annual leave allowance.
/// </summary>
public sealed record AnnualLeave(int Id, int UserId);
