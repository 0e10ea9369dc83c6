using Oblatix.CyveTor.Server.Timesheets.EmailReports;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Mailing.Settings;

public static class EmailReportingSettingsExtensions
{
    /// <summary>
    /// "emailReporting.reports", none by default.
    /// </summary>
    public static EmailReportSettings[] GetEmailReportingReports(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<EmailReportSettings[]>("emailReporting.reports") ?? [];

    /// <summary>
    /// "emailReporting.stateReports", none by default; its times are UTC whatever the time zone.
    /// </summary>
    public static EmailReportStateSettings[] GetEmailReportingStateReports(this IGlobalAppSettingsSnapshot snapshot, TimeZoneInfo timeZone)
        => snapshot.Get<EmailReportStateSettings[]>("emailReporting.stateReports") ?? [];

    public static void SetEmailReportingStateReports(this IGlobalAppSettingsUpdater updater, EmailReportStateSettings[] states, TimeZoneInfo timeZone)
        => updater.Update("emailReporting.stateReports", states);
}
