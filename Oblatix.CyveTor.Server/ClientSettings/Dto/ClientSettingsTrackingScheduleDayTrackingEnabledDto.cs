/*
 * One day's tracking window, given as an optional start and end time of day.
 */
using System;

namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsTrackingScheduleDayTrackingEnabledDto
    {
        public TimeSpan? StartTimeOfDay { get; set; }
        public TimeSpan? EndTimeOfDay { get; set; }
    }
}
