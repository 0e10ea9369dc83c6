using Oblatix.CyveTor.Shared.DeviceInformation;

namespace Oblatix.CyveTor.Shared.Timelines;

/// <summary>
/// The device timelines come from, with the name it is shown by.
/// </summary>
public sealed record TimelineEnvironment(DeviceInfo Environment, string? DeviceDisplayName);
