namespace Oblatix.CyveTor.Server.Settings;

/// <summary>
/// What counts as work time: the tracked applications and documents, active computer use, or the
/// whole span from a day's first to its last activity.
/// </summary>
public enum ActiveTimeSource
{
    CyveTorAppUsage,
    ActiveComputerUsage,
    DayInterval,
}
