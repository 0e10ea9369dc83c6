using CyveTor.Server.Plugins.Jira.DataAccess.Models;
using Oblatix.CyveTor.Shared.Time;

namespace CyveTor.Server.Plugins.Jira.Sync.LocalTime;

/// <summary>
/// The time a Jira user should have logged on an issue on a day, with the notes.
/// </summary>
public record LocalTimeEntry(string JiraUserId, DateOnly Date, string? Notes, string IssueKey, TimeSpanMinutes Duration)
{
    /// <summary>
    /// The worklog to add, started at the day's start.
    /// </summary>
    public static Worklog ToWorklog(LocalTimeEntry entry)
        => new(null, entry.IssueKey, new WorklogAuthor(entry.JiraUserId), entry.Notes, entry.Date.ToDateTime(), (int)entry.Duration * 60);
}
