/*
 * Turns one sync run's worklog changes and tagged time without an issue into a stored report, and
 * reads stored reports back. WriteSyncReportAndSaveAsync first deletes reports sent more than 31
 * days ago. It then maps each change to its server user through the Jira user id, adds one error
 * item per missing issue, and saves the report. GetSyncReportsAsync summarizes every stored report
 * for the list, and GetSyncReportAsync returns one report by id.
 */
using CyveTor.Server.Plugins.Jira.DataAccess.Models;
using CyveTor.Server.Plugins.Jira.Reporting.Database;
using CyveTor.Server.Plugins.Jira.Sync.TagDaySummaries;
using CyveTor.Server.Plugins.Jira.Sync.Update;
using Oblatix.CyveTor.Server.Plugins.Connections.SyncReports;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Plugins.Jira.Reporting;

/// <summary>
/// Saves each sync run that changed or missed something, keeps the reports of the last 31 days, and
/// lists them.
/// </summary>
public class SyncReportService(JiraSyncReportDatabase syncReportDatabase, IUserDatabase userDatabase, TranslationCache translationCache)
{
    private const int DayLimit = 31;

    public async Task WriteSyncReportAndSaveAsync(JiraUpdateReport[] updateReports, TagDaySummary[] missing, DateTime syncStartUtcTime, DateTime syncEndUtcTime,
        Dictionary<int, JiraUserWithTimeZone> jiraUsersByUserId, CancellationToken cancellationToken)
    {
        // A run with nothing to record saves nothing and also skips the pruning below.
        if (updateReports.Length == 0 && missing.Length == 0)
            return;

        var limit = Clock.DateTimeUtcNow().AddDays(-DayLimit);
        // The caller's token is not passed to the deletes, so a delete that has started is not
        // cancelled by it.
        foreach (var old in (await syncReportDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false)).Where(a => a.SentUtcTime < limit))
            await syncReportDatabase.DeleteAsync(old.Id, CancellationToken.None).ConfigureAwait(false);

        var usernames = (await userDatabase.GetUsersAsync(cancellationToken, [.. jiraUsersByUserId.Keys]).ConfigureAwait(false)).ToDictionary(a => a.UserId, a => a.Username);
        // GroupBy keeps ToDictionary from failing when several server users share one Jira
        // account; the first such user gets the item.
        var userIdsByJiraUserId = jiraUsersByUserId.GroupBy(a => a.Value.JiraUserId).ToDictionary(a => a.Key, a => a.First().Key);
        // Without a username, the user id is shown as text.
        JiraSyncReportItem Item(int userId, string issue, DateOnly date, int? old, int? @new, string? exception, DateTime syncUtcTime)
            => new(jiraUsersByUserId[userId].DisplayName, usernames.GetValueOrDefault(userId) ?? userId.ToString(), issue, date, old, @new, exception, syncUtcTime);

        // Before is used when it exists, After otherwise, because an add has no Before and a
        // delete has no After. Missing items multiply Duration by 60 for the seconds field, so 90
        // becomes 5400.
        var items = updateReports.Select(a => (a, Worklog: (a.Update.Before ?? a.Update.After)!))
            .Select(a => Item(userIdsByJiraUserId[a.Worklog.Author!.JiraUserId], a.Worklog.IssueKey, a.Worklog.Started.ToDateOnly(),
                a.a.Update.Before?.TimeSpentSeconds, a.a.Update.After?.TimeSpentSeconds, a.a.Exception?.Message, a.a.SyncUtcTime))
            .Concat(missing.Select(a => Item(a.UserId, a.Tag, a.Date, (int)a.Duration * 60, null, "Issue not found in Jira", syncEndUtcTime)));
        // SentUtcTime is set to now, and this is the time the pruning above compares against.
        await syncReportDatabase.SaveAsync(new JiraSyncReport(0, Clock.DateTimeUtcNow(), syncStartUtcTime, syncEndUtcTime, [.. items]), cancellationToken).ConfigureAwait(false);
    }

    public async Task<SyncReportsModel> GetSyncReportsAsync(CancellationToken cancellationToken)
    {
        var reports = await syncReportDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        // No reports gives no translations and an empty list.
        if (reports.Length == 0)
            return new SyncReportsModel(null, []);

        var translation = (await translationCache.GetTranslationAsync(cancellationToken: cancellationToken).ConfigureAwait(false)).Mapper;
        // The duration is cut to whole seconds, so 12.9 seconds shows as 12.
        return new SyncReportsModel(
            new SynReportsTranslationsModel(translation["jira.syncStartTimeUtc"], translation["jira.syncEndTimeUtc"], translation["jira.syncDurationInSeconds"],
                translation["jira.syncNumberOfTags"], translation["jira.noOfErrors"]),
            [.. reports.Select(a => new SyncReportModel(a.Id, a.SyncStartUtcTime, a.SyncEndUtcTime,
                TimeSpanSeconds.FromSeconds((long)(a.SyncEndUtcTime - a.SyncStartUtcTime).TotalSeconds), a.SyncReportItems.Length,
                a.SyncReportItems.Count(i => i.Exception != null)))]);
    }

    public Task<JiraSyncReport?> GetSyncReportAsync(int id, CancellationToken cancellationToken) => syncReportDatabase.GetAsync(id, cancellationToken);
}
