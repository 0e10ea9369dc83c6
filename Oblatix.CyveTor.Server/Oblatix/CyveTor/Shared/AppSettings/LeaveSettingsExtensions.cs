namespace Oblatix.CyveTor.Shared.AppSettings;

public static class LeaveSettingsExtensions
{
    /// <summary>
    /// "leave.approvalRequired": whether a leave waits for an approver; off by default.
    /// </summary>
    public static bool GetLeaveApprovalRequired(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<bool?>("leave.approvalRequired") ?? false;

    /// <summary>
    /// "leave.teamContentEditorCanSkipApproval": whether those who may edit leaves over a team only may
    /// skip approval of their own leaves, as server-wide leave editors may; off by default.
    /// </summary>
    public static bool GetTeamContentEditorCanSkipApproval(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<bool?>("leave.teamContentEditorCanSkipApproval") ?? false;

    /// <summary>
    /// "leave.usersCanSeeOtherUsersLeaves": whether leave reports show every user's leaves rather
    /// than those of the users one may see; off by default.
    /// </summary>
    public static bool GetUsersCanSeeOtherUsersLeaves(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<bool?>("leave.usersCanSeeOtherUsersLeaves") ?? false;

    /// <summary>
    /// "leave.annualLeaveAllowanceEnabled": whether users have a yearly leave allowance; off by
    /// default.
    /// </summary>
    public static bool GetAnnualLeaveAllowanceEnabled(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<bool?>("leave.annualLeaveAllowanceEnabled") ?? false;
}
