/*
 * Reads and writes the display theme setting stored under "display.theme".
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

namespace Oblatix.CyveTor.Shared.UserSettings.Extensions.Theme;

public static class ThemeSettingsExtensions
{
    /// <summary>
    /// "display.theme", <see cref="Themes.Default"/> when unset.
    /// </summary>
    public static Themes GetDisplayTheme(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<Themes?>("display.theme") ?? Themes.Default;

    /// <summary>
    /// Written as the enum's name text rather than its number.
    /// </summary>
    public static void SetDisplayTheme(this IGlobalAppSettingsUpdater updater, Themes theme)
        => updater.Update("display.theme", theme.ToString());
}
