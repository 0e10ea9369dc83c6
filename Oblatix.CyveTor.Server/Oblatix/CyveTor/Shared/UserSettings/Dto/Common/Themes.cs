namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

/// <summary>
/// The web UI's colour theme; Default leaves the choice to the browser.
/// </summary>
public enum Themes
{
    Default,
    Dark,
    Light,
}
