namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

/// <summary>
/// A tracked period of a legacy schedule day, as times of day.
/// </summary>
public class LegacyTrackingEnabledDto
{
    public TimeSpan? From { get; set; }
    public TimeSpan? To { get; set; }
}
