using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.EnvironmentDisplay;

public static class EnvironmentDisplaySettingsExtensions
{
    /// <summary>
    /// "display.environments", the current scope's saved devices; null when nothing is saved.
    /// </summary>
    public static EnvironmentDisplaySettings? GetEnvironmentDisplay(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<EnvironmentDisplaySettings>("display.environments");
}
