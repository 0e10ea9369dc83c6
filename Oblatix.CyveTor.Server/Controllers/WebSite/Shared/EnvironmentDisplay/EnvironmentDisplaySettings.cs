namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.EnvironmentDisplay;

/// <summary>
/// A user's saved device order and visibility: its own devices', and per other user it views.
/// </summary>
public sealed record EnvironmentDisplaySettings(EnvironmentDisplaySettings.Device[]? Environments, EnvironmentDisplaySettings.OtherUser[]? OtherUsers)
{
    public sealed record Device(string EnvironmentId, string? Visibility);

    public sealed record OtherUser(int UserId, Device[]? SaveDeviceOrderViewModel);
}
