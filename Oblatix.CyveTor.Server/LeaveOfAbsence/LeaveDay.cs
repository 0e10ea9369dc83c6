namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

/// <summary>
/// A user's leave on one date.
/// </summary>
public sealed record LeaveDay(LeaveType LeaveType, DayFractionType DayFractionType);
