namespace Oblatix.CyveTor.Shared.WebSite;

/// <summary>
/// A user's device as a report group: its id "userId;environmentId" and its name.
/// </summary>
public static class TimelineDevice
{
    public static string CreateId(int userId, string? environmentId) => $"{userId};{environmentId}";

    public static string CreateName(string deviceName, string userName) => $"{userName} ({deviceName})";
}
