namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Login;

/// <summary>
/// Whether a set-password link activates a new user or resets a password.
/// </summary>
public enum SetPasswordType
{
    CreatePassword,
    ResetPassword
}
