using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.TimeProviders;

/// <summary>
/// The system clock in the time zone the settings name ("general.timeZoneId"), else the machine's.
/// </summary>
public sealed class SettingsTimeProvider(GlobalAppSettings appSettings) : TimeProvider
{
    public override TimeZoneInfo LocalTimeZone
        => appSettings.GetSnapshot().Get<string>("general.timeZoneId") is { Length: > 0 } id
           && TimeZoneInfo.TryFindSystemTimeZoneById(id, out var timeZone)
            ? timeZone
            : TimeZoneInfo.Local;
}
