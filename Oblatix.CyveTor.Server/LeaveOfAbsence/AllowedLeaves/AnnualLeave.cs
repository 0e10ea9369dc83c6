namespace Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;

/// <summary>
/// A user's annual leave allowance for a year, in work days.
/// </summary>
public sealed record AnnualLeave(int Id, int UserId, int Year, decimal Days);
