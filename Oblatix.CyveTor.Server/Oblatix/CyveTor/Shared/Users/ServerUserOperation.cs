namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// What the current user may do to another user.
/// </summary>
public enum ServerUserOperation
{
    Edit,
    Remove,
    Activate,
    ResetPassword,
    SendEmail,
    SetPrimaryTeam
}
