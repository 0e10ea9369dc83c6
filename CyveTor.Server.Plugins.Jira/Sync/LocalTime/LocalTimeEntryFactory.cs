using CyveTor.Server.Plugins.Jira.Sync.TagDaySummaries;
using Oblatix.CyveTor.Shared.Time;

namespace CyveTor.Server.Plugins.Jira.Sync.LocalTime;

/// <summary>
/// Sums the day summaries per user, day, notes and issue; summaries whose issue is not among the
/// issue keys are the missing ones. Less than a minute is not logged.
/// </summary>
public static class LocalTimeEntryFactory
{
    public static (LocalTimeEntry[] Entries, TagDaySummary[] Missing) CreateLocalTimeEntries(TagDaySummary[] summaries, HashSet<string> issueKeys)
    {
        var entries = summaries.Where(a => a.JiraIssueKey != null && issueKeys.Contains(a.JiraIssueKey))
            .GroupBy(a => (a.JiraUserId, a.Date, Notes: string.IsNullOrEmpty(a.Notes) ? null : a.Notes, a.JiraIssueKey))
            .Select(a => new LocalTimeEntry(a.Key.JiraUserId, a.Key.Date, a.Key.Notes, a.Key.JiraIssueKey!, new TimeSpanMinutes(a.Sum(b => b.Duration.Minutes))))
            .Where(a => a.Duration > TimeSpanMinutes.Zero).ToArray();
        return (entries, summaries.Where(a => a.JiraIssueKey == null || !issueKeys.Contains(a.JiraIssueKey)).ToArray());
    }
}
