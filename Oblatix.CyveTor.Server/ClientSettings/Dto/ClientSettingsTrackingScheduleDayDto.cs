using System;

namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    /// <summary>
    /// The periods of a week day in which the client tracks.
    /// </summary>
    public class ClientSettingsTrackingScheduleDayDto
    {
        public DayOfWeek? DayOfWeek { get; set; }
        public ClientSettingsTrackingScheduleDayTrackingEnabledDto[] TrackingEnabled { get; set; }
    }
}
