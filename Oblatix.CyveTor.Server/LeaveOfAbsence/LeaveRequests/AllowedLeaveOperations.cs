namespace Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;

public static class AllowedLeaveOperations
{
    /// <summary>
    /// What the current user may do with a leave (no status: a leave yet to be created). Only the
    /// leave's user and those who may approve the user's leaves get any operation; approving one's
    /// own leave needs the right to skip approval. Without required approval both may change and
    /// delete the leave; with it, the user edits or withdraws a pending request and asks to delete
    /// an approved leave, while the approver decides and may change or delete approved leaves.
    /// </summary>
    public static IReadOnlySet<LeaveOperation> Get(
        int currentUserId,
        int leaveUserId,
        bool usersCanSeeOtherUsersLeaves,
        LeaveApprovalStatus? requestApprovalStatus,
        bool currentUserCanApproveUsersLeaves,
        bool teamContentEditorCanSkipApproval,
        bool leaveApprovalRequired)
    {
        var isOwnLeave = currentUserId == leaveUserId;
        var canApprove = currentUserCanApproveUsersLeaves && (!isOwnLeave || teamContentEditorCanSkipApproval);
        var operations = new HashSet<LeaveOperation>();

        if (!isOwnLeave && !canApprove)
            return operations;

        if (requestApprovalStatus is null)
        {
            operations.Add(LeaveOperation.Create);
        }
        else if (!leaveApprovalRequired)
        {
            operations.UnionWith([LeaveOperation.Update, LeaveOperation.Delete]);
        }
        else if (requestApprovalStatus == LeaveApprovalStatus.PendingApproval)
        {
            operations.UnionWith([LeaveOperation.Update, LeaveOperation.Delete]);
            if (canApprove)
                operations.UnionWith([LeaveOperation.Approve, LeaveOperation.Deny]);
        }
        else if (requestApprovalStatus == LeaveApprovalStatus.DeleteRequested)
        {
            if (isOwnLeave)
                operations.Add(LeaveOperation.CancelDelete);
            if (canApprove)
                operations.UnionWith([LeaveOperation.ApproveDelete, LeaveOperation.DenyDelete]);
        }
        else
        {
            if (isOwnLeave)
                operations.Add(LeaveOperation.RequestDelete);
            if (canApprove)
                operations.UnionWith([LeaveOperation.Update, LeaveOperation.Delete]);
        }

        return operations;
    }
}
