namespace Oblatix.CyveTor.Shared.AppSettings;

public static class MailingSettingsExtensions
{
    /// <summary>
    /// "mailing.enabled": whether scheduled e-mail reports are sent; off by default.
    /// </summary>
    public static bool GetMailingEnabled(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<bool?>("mailing.enabled") ?? false;

    /// <summary>
    /// "mailing.fromAddress": the sender of the server's mails.
    /// </summary>
    public static string GetFromMailAddress(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<string>("mailing.fromAddress") ?? "cyvetor@localhost";

    /// <summary>
    /// "mailing.url": the web-mail service mails are posted to; none by default.
    /// </summary>
    public static string? MailingUrl(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<string>("mailing.url");

    /// <summary>
    /// "general.timeZoneId", the machine's time zone when unset or unknown.
    /// </summary>
    public static TimeZoneInfo GetTimeZoneInfoOrLocal(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<string>("general.timeZoneId") is { Length: > 0 } id && TimeZoneInfo.TryFindSystemTimeZoneById(id, out var timeZone)
            ? timeZone
            : TimeZoneInfo.Local;
}
