using System.Globalization;

namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

/// <summary>
/// A worklog to add or change on Jira Server; started in the author's time zone.
/// </summary>
public record CreateServerWorklogRequestBody(string? Comment, string Started, int TimeSpentSeconds)
{
    public static CreateServerWorklogRequestBody CreateFromWorklog(Worklog worklog, TimeZoneInfo timeZoneInfo)
        => new(worklog.Comment, FormatStarted(worklog.Started, timeZoneInfo), worklog.TimeSpentSeconds);

    public static string FormatStarted(DateTime started, TimeZoneInfo timeZoneInfo)
    {
        var offset = timeZoneInfo.GetUtcOffset(started);
        return started.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture) + (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString("hhmm");
    }
}
