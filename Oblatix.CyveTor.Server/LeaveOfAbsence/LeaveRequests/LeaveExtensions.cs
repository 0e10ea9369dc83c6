namespace Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;

public static class LeaveExtensions
{
    /// <summary>
    /// When asked and approval is required, drops the leaves still waiting for approval; a leave
    /// whose deletion is requested stands until the deletion is approved.
    /// </summary>
    public static IEnumerable<Leave> OnlyApproved(this IEnumerable<Leave> leaves, bool onlyApproved, Func<bool> approvalRequired)
        => onlyApproved && approvalRequired()
            ? leaves.Where(a => a.ApprovalStatus != LeaveApprovalStatus.PendingApproval)
            : leaves;
}
