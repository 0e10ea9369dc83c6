/*
 * Where a leave stands in approval, including a pending request to delete it.
 */
namespace Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;

public enum LeaveApprovalStatus
{
    Approved,
    PendingApproval,
    ApprovalNotRequired,
    DeleteRequested
}
