using Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

/// <summary>
/// A leave as shown: its user and type, the approver if that user may still approve it, the
/// approver's name, the work days it takes and what the current user may do with it.
/// </summary>
public sealed record LeaveWithUser(
    Leave Leave,
    ServerUser User,
    LeaveType LeaveType,
    int? Approver,
    string? ApprovedBy,
    decimal ActualDays,
    LeaveOperation[] AllowedOperations)
{
    public DateOnly From => Leave.From;
    public DateOnly To => Leave.To;
    public DayFractionType DayFractionType => Leave.DayFractionType;

    public static LeaveWithUser Create(Leave leave, ServerUser user, LeaveType leaveType, int? approver, string? approvedBy,
        decimal actualDays, LeaveOperation[] allowedOperations, Translation translation)
        => new(leave, user, leaveType, approver, approvedBy, actualDays, allowedOperations);
}
