/*
 * Privacy and notification options: tray icon, away notifications, the away view while a stopwatch
 * runs, and close behaviour. All are nullable.
 */
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsPrivacyAndNotificationsDto
    {
        public bool? ShowTrayIcon { get; set; }
        public bool? ComingFromAwayNotification { get; set; }
        public bool? ShowAwayViewIfStopwatchIsRunning { get; set; }
        public TrackOnClose? TrackOnClose { get; set; }
        public LockOnClose? LockOnClose { get; set; }
    }
}
