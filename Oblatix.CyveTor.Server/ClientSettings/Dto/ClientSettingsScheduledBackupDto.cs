/*
 * Scheduled backup options: enabled flag, weekday as an int, time of day, file name, folder,
 * feature names and keep count.
 */
using System;

namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsScheduledBackupDto
    {
        public bool? Enabled { get; set; }
        public int? DayOfWeek { get; set; }
        public TimeSpan? TimeOfDay { get; set; }
        public string FileName { get; set; }
        public string Folder { get; set; }
        public string[] Features { get; set; }
        public int? KeepCount { get; set; }
    }
}
