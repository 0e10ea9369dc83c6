namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// What a signed-in user may do; the server roles grant them.
/// </summary>
public enum Operation
{
    UiAccess,
    UiReportsAccess,
    EditSettings,
    EditScreenshotsSettings,
    CreateSetup,
    EditTimelines,
    EditTeams,
    EditContent,
    EditLeave,
    ViewTimelines,
    ViewUsers,
    EditProductivity,
    ConfigurePlugins
}
