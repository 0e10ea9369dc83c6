using Oblatix.CyveTor.Shared.Display;

namespace Oblatix.CyveTor.Shared.AppSettings;

public static class DisplaySettingsExtensions
{
    /// <summary>
    /// "display.hourFormat", the 24-hour clock by default.
    /// </summary>
    public static DisplayHourFormat GetDisplayHourFormat(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<DisplayHourFormat?>("display.hourFormat") ?? DisplayHourFormat.HourFormat24;

    /// <summary>
    /// "display.decimalSeparator", a point by default.
    /// </summary>
    public static string GetDisplayDecimalSeparator(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<string>("display.decimalSeparator") ?? ".";

    /// <summary>
    /// "display.dateFormat", year-month-day by default.
    /// </summary>
    public static string GetDisplayDateFormat(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<string>("display.dateFormat") ?? "yyyy-MM-dd";

    /// <summary>
    /// "display.statisticsTimeSpanFormat", hours and minutes by default.
    /// </summary>
    public static TimeSpanFormat GetDisplayStatisticsTimeSpanFormat(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<TimeSpanFormat?>("display.statisticsTimeSpanFormat") ?? TimeSpanFormat.HoursMinutes;
}
