using Oblatix.CyveTor.Server.LeaveOfAbsence.AnnualLeaveDays;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;

/// <summary>
/// A user's annual allowance for a year and the days used; empty: no allowance set.
/// </summary>
public sealed record YearAnnualLeaveRemainingModel(int UserId, int Year, decimal Allowance, decimal Used)
{
    public static YearAnnualLeaveRemainingModel Create(AnnualLeaveRemaining remaining)
        => new(remaining.UserId, remaining.Year, remaining.Allowance, remaining.Used);

    public static YearAnnualLeaveRemainingModel CreateEmpty(int userId, int year) => new(userId, year, 0, 0);
}
