namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup;

/// <summary>
/// Whether the user a client deployment file names may sign in.
/// </summary>
public enum ClientValidStatus
{
    Valid,
    Invalid,
    Locked
}
