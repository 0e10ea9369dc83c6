namespace Oblatix.CyveTor.Server.LeaveOfAbsence.AnnualLeaveDays;

/// <summary>
/// A user's annual leave allowance for a year and the work days of annual leave taken in it.
/// </summary>
public sealed record AnnualLeaveRemaining(int UserId, int Year, decimal Allowance, decimal Used)
{
    public decimal Remaining => Allowance - Used;
}
