/*
 * One weekday's tracking-enabled entries from the legacy settings; both the array and its items
 * may be null.
 */
namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

public class LegacyDay
{
    public DayOfWeek DayOfWeek { get; set; }
    public LegacyTrackingEnabledDto?[]? TrackingEnabled { get; set; }
}
