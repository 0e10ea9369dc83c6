namespace Oblatix.CyveTor.Shared.Ui;

/// <summary>
/// Who may send a UI request: Anonymous anyone, Private a signed-in user with UI access, every
/// other level a signed-in user with UI and report access.
/// </summary>
public enum UiRequestAccess
{
    Anonymous,
    Authorized,
    Private,
    User,
    WebSite,
    PrimaryWebSite,
    PrimaryAndAdditionalWebSite,
}
