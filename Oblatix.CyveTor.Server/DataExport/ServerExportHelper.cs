/*
 * Formats export values as text using the invariant culture, so only the chosen format strings and
 * separator vary, not the server's locale.
 */
using System.Globalization;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.Display;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.DataExport;

/// <summary>
/// Exported values as text, in the display and export settings' forms.
/// </summary>
public static class ServerExportHelper
{
    public static string GetDateString(DateTime date, ExportDateTimeFormat exportDateTimeFormat, string displayDateFormat)
        => date.ToString(exportDateTimeFormat == ExportDateTimeFormat.Iso8601 ? "yyyy-MM-dd" : displayDateFormat, CultureInfo.InvariantCulture);

    /// <summary>
    /// Empty for no time.
    /// </summary>
    public static string GetTimeOfDayString(TimeSpan? timeOfDay, DisplayHourFormat hourFormat)
        => timeOfDay == null ? "" : DateTime.MinValue.Add(timeOfDay.Value).ToString(hourFormat == DisplayHourFormat.HourFormat12 ? "h:mm tt" : "HH:mm", CultureInfo.InvariantCulture);

    /// <summary>
    /// E.g. 7:30, 7:30:00 or 7.50; negative with a leading minus.
    /// </summary>
    public static string GetTimespanString(TimeSpanSeconds timeSpan, TimeSpanFormat format, string decimalSeparator)
    {
        // The sign is set aside first so the parts below work on the absolute value; for example,
        // -27000 seconds give -7.50, -7:30:00 or -7:30.
        var sign = timeSpan.Seconds < 0 ? "-" : "";
        var seconds = Math.Abs(timeSpan.Seconds);
        // Hours are not capped at 24, and integer division drops leftover seconds in the short
        // form: 90059 seconds give 25:00.
        return sign + format switch
        {
            TimeSpanFormat.DecimalHours => (seconds / 3600.0).ToString("0.00", CultureInfo.InvariantCulture).Replace(".", decimalSeparator),
            TimeSpanFormat.HoursMinutesSeconds => $"{seconds / 3600}:{seconds / 60 % 60:00}:{seconds % 60:00}",
            _ => $"{seconds / 3600}:{seconds / 60 % 60:00}",
        };
    }
}
