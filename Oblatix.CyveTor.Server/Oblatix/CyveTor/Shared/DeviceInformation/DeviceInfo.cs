namespace Oblatix.CyveTor.Shared.DeviceInformation;

/// <summary>
/// A device that tracks time, by its environment id.
/// </summary>
public sealed record DeviceInfo(string EnvironmentId, string? DeviceSystemName, string? OperatingSystemName);
