namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// How durations are shown: 7:30, 7:30:00 or 7.5.
/// </summary>
public enum TimeSpanFormat
{
    HoursMinutes,
    HoursMinutesSeconds,
    DecimalHours,
}
