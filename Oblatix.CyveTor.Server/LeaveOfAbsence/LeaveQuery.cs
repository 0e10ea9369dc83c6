namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

/// <summary>
/// The leaves of the users (null: everyone) that overlap From..To.
/// </summary>
public sealed class LeaveQuery(int[]? userIds, DateOnly from, DateOnly to, bool onlyApproved = false)
{
    public int[]? UserIds { get; } = userIds;
    public DateOnly From { get; } = from;
    public DateOnly To { get; } = to;
    public bool OnlyApproved { get; } = onlyApproved;
}
