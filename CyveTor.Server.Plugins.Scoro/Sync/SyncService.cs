/*
 * Reads each Scoro-linked user's daily tagged time and Scoro's existing non-zero entries for the
 * same days, matches tags to Scoro tasks by name, and compares the two by user, task and day. The
 * resulting creates, changes and deletes are applied one at a time; each failure is caught and
 * kept. Everything, including the tags that matched no task, then goes into a single sync report.
 * Settings come from the global snapshot and from each user's own layer.
 */
using System.Text.Json;
using CyveTor.Server.Plugins.Scoro.DataAccess;
using CyveTor.Server.Plugins.Scoro.DataAccess.Models;
using CyveTor.Server.Plugins.Scoro.Reporting;
using CyveTor.Server.Plugins.Scoro.Settings;
using CyveTor.Server.Plugins.Scoro.Sync.TagDaySummaries;
using CyveTor.Server.Plugins.Scoro.Sync.Update;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Json;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Plugins.Scoro.Sync;

/// <summary>
/// Syncs the tagged time of the users signed in to Scoro to time entries, one per user, task and
/// day, from the sync start (at most MaxSyncDays back) to today: entries are created, changed to
/// the tagged time, or deleted where their task has no tagged time left that day; each run writes
/// a sync report. One run at a time.
/// </summary>
public class SyncService(IUserDatabase userDatabase, GlobalAppSettings appSettings, IPluginSecretProtector secretProtector, DataProvider dataProvider, TagDaySummaryReader daySummaryReader,
    ITagCombinationStore tagCombinationStore, SyncReportService syncReportService, ILogger<SyncService> logger)
{
    /// <summary>
    /// Limits how far back a run reaches: from is the later of today minus 31 days and the sync
    /// start date, so 40 days after the first configuration it is today minus 31, and 5 days after
    /// it is the sync start.
    /// </summary>
    public const int MaxSyncDays = 31;
    private readonly AsyncLock _lock = new();

    public async Task SyncAsync(CancellationToken cancellationToken)
    {
        // Held for the whole run, Scoro calls included, and released when the method returns.
        using var _ = await _lock.LockAsync(cancellationToken).ConfigureAwait(false);
        var snapshot = appSettings.GetSnapshot(SettingsScopes.Global);
        // Without a configuration, nothing is read or written, not even a report.
        if (snapshot.GetScoroConfiguration(secretProtector) is null)
            return;
        // Keyed by server user id; only users whose own settings hold a Scoro user are included.
        var scoroUsersByUserId = new Dictionary<int, ScoroReportUser>();
        foreach (var user in await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false))
            if (appSettings.GetSnapshot(SettingsScopes.User(user.UserId)).GetScoroUser() is { } scoroUser)
                scoroUsersByUserId[user.UserId] = new ScoroReportUser(scoroUser.Username, scoroUser.UserId);
        // With no linked users, the run ends without writing a report.
        if (scoroUsersByUserId.Count == 0)
            return;

        var syncStart = Clock.DateTimeUtcNow();
        var today = Clock.Today();
        // Without a stored sync start date, only today is synced.
        var from = new[] { today.AddDays(-MaxSyncDays), snapshot.GetScoroSyncStartDate() ?? today }.Max();
        var summaries = await daySummaryReader.GetAsync(scoroUsersByUserId.ToDictionary(a => a.Key, a => a.Value.UserId),
            snapshot.GetScoroSettings()?.StartingTags ?? ScoroSettings.DefaultStartingTags, from, today, cancellationToken).ConfigureAwait(false);
        var remoteEntries = await dataProvider.GetNonZeroDurationTimeEntriesAsync(from.ToDateTime(TimeOnly.MinValue), today.ToDateTime(TimeOnly.MinValue),
            scoroUsersByUserId.Values.Select(a => a.UserId).ToArray(), cancellationToken).ConfigureAwait(false);

        // The tags' tasks by the ids their combinations keep, else by name; the entries' tasks by id.
        var eventIdsByTag = ((await tagCombinationStore.GetAsync(cancellationToken).ConfigureAwait(false))?.TagCombinations ?? [])
            .Where(a => a.CustomData is not null && a.Tags.Length == 1)
            .ToLookup(a => a.Tags[0], a => JsonSerializer.Deserialize<ScoroTagCombinationCustomData>(a.CustomData!, JsonOptions.Default)!.EventId, StringComparer.OrdinalIgnoreCase);
        // Task ids to fetch are the ids that single-tag combinations keep for these tags plus
        // every remote entry's task id; the tag names are passed as well so that tasks can be
        // found by name.
        var tags = summaries.Select(a => a.Tag).Distinct().ToArray();
        var tasks = await dataProvider.GetAllNeededTasksAsync([.. tags.SelectMany(a => eventIdsByTag[a]).Concat(remoteEntries.Select(a => a.EventId)).Distinct()],
            tags, cancellationToken).ConfigureAwait(false);
        var tasksByName = tasks.ToDictionary(a => a.EventName, StringComparer.OrdinalIgnoreCase);
        var taskIds = tasks.Select(a => a.EventId).ToHashSet();
        // Tags with no task of that name never reach Scoro; they appear only in the report.
        var missing = summaries.Where(a => !tasksByName.ContainsKey(a.Tag)).ToArray();
        // Summaries for the same user, task and day are summed, so tags "Fix" and "fix" at 30 and
        // 45 minutes become one 75-minute entry; zero totals are dropped, which leads to the
        // remote entry's deletion.
        var localEntries = summaries.Where(a => tasksByName.ContainsKey(a.Tag))
            .GroupBy(a => (a.ScoroUserId, tasksByName[a.Tag].EventId, a.Date))
            .Select(a => new ScoroTimeEntry(null, a.Key.ScoroUserId, a.Key.EventId, a.Key.Date.ToDateTime(TimeOnly.MinValue), new TimeSpanMinutes(a.Sum(b => b.Duration.Minutes))))
            .Where(a => a.Duration > TimeSpanMinutes.Zero)
            .ToDictionary(a => (a.UserId, a.EventId, a.StartDateTime.ToDateOnly()));

        var updates = new List<ScoroUpdate>();
        // Remote entries on tasks that were not fetched are left untouched.
        foreach (var remote in remoteEntries.Where(a => taskIds.Contains(a.EventId)))
        {
            // Remove also consumes the match, so each local entry pairs with at most one remote
            // entry: no match deletes the remote, a different duration modifies it while keeping
            // its id and start, and an equal duration does nothing.
            if (!localEntries.Remove((remote.UserId, remote.EventId, remote.StartDateTime.ToDateOnly()), out var local))
                updates.Add(new ScoroUpdate(remote, null));
            else if (local.Duration != remote.Duration)
                updates.Add(new ScoroUpdate(remote, remote with { Duration = local.Duration }));
        }
        // Local entries left unmatched have no remote entry and are created without an id.
        updates.AddRange(localEntries.Values.Select(a => new ScoroUpdate(null, a)));

        var reports = new List<ScoroUpdateReport>();
        // Updates run in sequence, each stamped with the time it finished.
        foreach (var update in updates)
            reports.Add(new ScoroUpdateReport(update, await UpdateAsync(update, cancellationToken).ConfigureAwait(false), Clock.DateTimeUtcNow()));
        await syncReportService.WriteSyncReportAndSave([.. reports], missing, tasks, scoroUsersByUserId, syncStart, Clock.DateTimeUtcNow(), cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Creates, changes or deletes the entry; returns the error rather than throwing it.
    /// </summary>
    private async Task<Exception?> UpdateAsync(ScoroUpdate update, CancellationToken cancellationToken)
    {
        try
        {
            // With no Before, the update is a create, so After is set.
            if (update.Before is null)
                await dataProvider.CreateTimeEntryAsync(update.After!, cancellationToken).ConfigureAwait(false);
            else if (update.After is null)
                await dataProvider.DeleteTimeEntryAsync(update.Before.TimeEntryId!.Value, cancellationToken).ConfigureAwait(false);
            else
                await dataProvider.ModifyTimeEntryAsync(update.After, cancellationToken).ConfigureAwait(false);
            return null;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // The task id comes from Before, or from After for a create.
            logger.LogWarning(e, "Scoro time entry {TimeEntryId} of task {EventId} not synced", update.Before?.TimeEntryId, (update.Before ?? update.After)!.EventId);
            return e;
        }
    }
}
