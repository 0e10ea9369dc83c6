/*
 * General client behaviour switches and the first day of week. All are nullable, so an unset
 * option differs from false.
 */
using System;

namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsGeneralDto
    {
        public bool? AllowEditSettings { get; set; }
        public bool? AllowExit { get; set; }
        public bool? KeepUiRunningWhenClosed { get; set; }
        public bool? AlwaysRunMinimized { get; set; }
        public bool? StartWhenWindowsStarts { get; set; }
        public bool? ProcessMonitorEnabled { get; set; }

        public DayOfWeek? FirstDayOfWeek { get; set; }
    }
}
