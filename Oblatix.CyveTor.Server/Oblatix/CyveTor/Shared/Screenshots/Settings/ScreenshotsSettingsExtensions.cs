/*
 * Reads and writes the screenshot settings under the "screenshots" app setting key; when nothing
 * is stored, a settings object with screenshots disabled is returned.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Screenshots.Settings;

public static class ScreenshotsSettingsExtensions
{
    public static ScreenshotsSettings GetScreenshotsSettings(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<ScreenshotsSettings>("screenshots") ?? new ScreenshotsSettings(false, null, null, null, false);

    public static void SetScreenshotsSettings(this IGlobalAppSettingsUpdater updater, ScreenshotsSettings settings)
        => updater.Update("screenshots", settings);

    /// <summary>
    /// Reads the current settings through the updater, which also serves as a snapshot here, so
    /// only Enabled changes and the other fields are written back as they were.
    /// </summary>
    public static void SetScreenshotsEnabled(this IGlobalAppSettingsUpdater updater, bool enabled)
        => updater.SetScreenshotsSettings(updater.GetScreenshotsSettings() with { Enabled = enabled });
}
