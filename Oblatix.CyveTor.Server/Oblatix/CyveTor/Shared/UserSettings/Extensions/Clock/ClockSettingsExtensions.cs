using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.UserSettings.Extensions.Clock;

public static class ClockSettingsExtensions
{
    /// <summary>
    /// "general.timeZoneId", an IANA id; null for the system's time zone.
    /// </summary>
    public static string? GetGeneralTimeZoneId(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<string>("general.timeZoneId");
}
