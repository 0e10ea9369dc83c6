/*
 * The actions that can be performed on a leave request.
 */
namespace Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;

public enum LeaveOperation
{
    Create,
    Update,
    RequestDelete,
    CancelDelete,
    Approve,
    Deny,
    DenyDelete,
    ApproveDelete,
    Delete
}
