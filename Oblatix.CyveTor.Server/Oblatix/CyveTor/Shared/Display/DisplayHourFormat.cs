namespace Oblatix.CyveTor.Shared.Display;

/// <summary>
/// Whether times of day are shown on a 12-hour or a 24-hour clock.
/// </summary>
public enum DisplayHourFormat
{
    HourFormat12,
    HourFormat24,
}
