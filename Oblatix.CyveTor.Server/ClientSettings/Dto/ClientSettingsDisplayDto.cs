/*
 * Display options for statistics and day-summary duration formats, day start shift, snap period
 * and theme. The theme can be given both as a LegacyTheme value and as a name, and every field
 * stays null when unset.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.ClientSettings;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsDisplayDto
    {
        public TimeSpanFormat? StatisticsTimeSpanFormat { get; set; }
        public TimeSpanFormat? DaySummaryTimeSpanFormat { get; set; }
        public int? DayStartShift { get; set; }
        public int? SnapPeriod { get; set; }
        public LegacyTheme? Theme { get; set; }
        public string ThemeName { get; set; }
    }
}
