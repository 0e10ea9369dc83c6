namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

/// <summary>
/// The legacy tracking schedule: the days with their tracked periods.
/// </summary>
public class LegacyTrackingScheduleDto
{
    public LegacyDay?[]? ScheduledDays { get; set; }
}
