namespace Oblatix.CyveTor.Server.LeaveOfAbsence.AnnualLeaveDays;

/// <summary>
/// Days of a user's annual leave not among the stored leaves (a leave being entered), counted as
/// full days.
/// </summary>
public sealed record UserLeaveInterval(int UserId, DateOnly From, DateOnly To);
