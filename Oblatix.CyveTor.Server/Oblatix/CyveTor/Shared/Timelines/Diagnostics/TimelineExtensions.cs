namespace Oblatix.CyveTor.Shared.Timelines.Diagnostics;

public static class TimelineExtensions
{
    public static bool IsTimelinePrivate(this Timeline timeline) => timeline.Private;

    /// <summary>
    /// The name of the timeline's device; null without a known environment.
    /// </summary>
    public static string? GetDeviceDisplayName(this Timeline timeline, TimelineEnvironment? environment)
        => environment?.DeviceDisplayName ?? environment?.Environment.DeviceSystemName;
}
