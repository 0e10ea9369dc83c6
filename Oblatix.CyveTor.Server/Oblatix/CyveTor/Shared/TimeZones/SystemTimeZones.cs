namespace Oblatix.CyveTor.Shared.TimeZones;

public static class SystemTimeZones
{
    /// <summary>
    /// The time zones this machine knows, by IANA id.
    /// </summary>
    public static (string IanaId, string DisplayName)[] Get()
        => TimeZoneInfo.GetSystemTimeZones()
            .Select(a => (a.HasIanaId || !TimeZoneInfo.TryConvertWindowsIdToIanaId(a.Id, out var ianaId) ? a.Id : ianaId, a.DisplayName))
            .ToArray();
}
