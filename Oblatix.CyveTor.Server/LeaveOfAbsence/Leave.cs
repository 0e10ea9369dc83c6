/*
 * An immutable leave record. CreateNew builds an unsaved leave, and its Id of 0 and null Timestamp
 * let the database assign both on save.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

/// <summary>
/// A user's leave from one day to another, both included.
/// </summary>
public sealed record Leave
{
    /// <summary>
    /// Zero until saved; the leave database then gives the next free id.
    /// </summary>
    public int Id { get; init; }
    public int UserId { get; init; }
    public int LeaveTypeId { get; init; }
    public DateOnly From { get; init; }
    public DateOnly To { get; init; }
    public LeaveApprovalStatus ApprovalStatus { get; init; }
    /// <summary>
    /// Null when the leave has no approver, and notifications then go to no approver.
    /// </summary>
    public int? ApproverId { get; init; }
    public DayFractionType DayFractionType { get; init; }
    /// <summary>The stored document's timestamp; null until saved.</summary>
    public RandomSequence? Timestamp { get; init; }

    public static Leave CreateNew(int userId, int typeId, DateOnly from, DateOnly to, LeaveApprovalStatus approvalStatus,
        DayFractionType dayFractionType, int? approverId)
        => new()
        {
            UserId = userId, LeaveTypeId = typeId, From = from, To = to, ApprovalStatus = approvalStatus,
            DayFractionType = dayFractionType, ApproverId = approverId
        };
}
