/*
 * Pushes users' tracked time to Jira as worklogs. SyncActivitiesToJira runs every sync behind one
 * async lock and skips a per-user request when another run already counted that user while it
 * waited. DoSyncActivitiesToJira picks the current user or all users, running each user in their
 * own context scope when multitenancy is on. DoSyncActivitiesToJiraForTenant maps users to Jira
 * accounts and reads local day summaries and Jira worklogs over a window of at most MaxSyncDays.
 * It turns them into updates, applies them through the cloud or server updater and saves a report.
 * The per-user counter dictionary links the lock check to the bookkeeping done after each pass.
 */
using System.Collections.Concurrent;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Users;
using CyveTor.Server.Plugins.Jira.DataAccess;
using CyveTor.Server.Plugins.Jira.DataAccess.Models;
using CyveTor.Server.Plugins.Jira.Reporting;
using CyveTor.Server.Plugins.Jira.Settings;
using CyveTor.Server.Plugins.Jira.Sync.LocalTime;
using CyveTor.Server.Plugins.Jira.Sync.SyncedTimeEntries;
using CyveTor.Server.Plugins.Jira.Sync.TagDaySummaries;
using CyveTor.Server.Plugins.Jira.Sync.Update;
using Microsoft.Extensions.Logging;

namespace CyveTor.Server.Plugins.Jira.Sync;

public class SyncService
{
    /// <summary>
    /// Caps how far back a sync reaches. With a configured start date 60 days ago the window starts
    /// 31 days before today; with one 10 days ago it starts there.
    /// </summary>
    public static readonly int MaxSyncDays = 31;
    /// <summary>
    /// Number of finished sync passes per server user id, bumped after each pass that covered the
    /// user. A missing key reads as 0, so the first run for a user compares 0 with 0 and proceeds.
    /// </summary>
    private readonly ConcurrentDictionary<int, int> _lastUpdateByUserId = [];
    private readonly IUserDatabase _userDatabase;
    private readonly GlobalAppSettings _appSettings;
    private readonly ILogger<SyncService> _logger;
    private readonly TagDaySummaryReader _daySummaryReader;
    private readonly DataProvider _dataProvider;
    private readonly JiraCloudUpdater _jiraCloudUpdater;
    private readonly SyncReportService _syncReportService;
    private readonly IPluginSecretProtector _secretProtector;
    private readonly IUserAccessor _userAccessor;
    private readonly UserContextFactory _userContextFactory;
    private readonly IUserContextScopeFactory _userContextScopeFactory;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly JiraServerUpdater _jiraServerUpdater;
    private readonly JiraSyncedTimeEntriesProvider _syncedTimeEntriesProvider;
    /// <summary>
    /// One lock for the whole service, so single-user and all-user syncs never overlap on this
    /// instance.
    /// </summary>
    private readonly AsyncLock _synchronizationLock = new();

    public SyncService(
        IUserDatabase userDatabase,
        GlobalAppSettings appSettings,
        ILogger<SyncService> logger,
        TagDaySummaryReader daySummaryReader,
        DataProvider dataProvider,
        JiraCloudUpdater jiraCloudUpdater,
        SyncReportService syncReportService,
        IPluginSecretProtector secretProtector,
        IUserAccessor userAccessor,
        UserContextFactory userContextFactory,
        IUserContextScopeFactory userContextScopeFactory,
        IMultitenancySettings multitenancySettings,
        JiraServerUpdater jiraServerUpdater,
        JiraSyncedTimeEntriesProvider syncedTimeEntriesProvider)
    {
        _userDatabase = userDatabase;
        _appSettings = appSettings;
        _logger = logger;
        _daySummaryReader = daySummaryReader;
        _dataProvider = dataProvider;
        _jiraCloudUpdater = jiraCloudUpdater;
        _syncReportService = syncReportService;
        _secretProtector = secretProtector;
        _userAccessor = userAccessor;
        _userContextFactory = userContextFactory;
        _userContextScopeFactory = userContextScopeFactory;
        _multitenancySettings = multitenancySettings;
        _jiraServerUpdater = jiraServerUpdater;
        _syncedTimeEntriesProvider = syncedTimeEntriesProvider;
    }

    /// <summary>
    /// Entry point for both a request-bound user and a background run with no current user.
    /// </summary>
    public async Task SyncActivitiesToJira(CancellationToken cancellationToken = default)
    {
        // The counter is read before waiting on the lock so a change seen after acquiring it shows
        // another run finished for this user meanwhile. Without a current user this stays 0 and
        // the skip check below never applies, so background runs always execute.
        var lastUserUpdateBeforeLock = _userAccessor.HasValue
            ? _lastUpdateByUserId.GetValueOrDefault(_userAccessor.User.UserId)
            : 0;

        using (await _synchronizationLock.LockAsync(cancellationToken).ConfigureAwait(false))
        {
            // If another thread was already executing an update, there is no need to re-execute
            if (_userAccessor.HasValue
                && _lastUpdateByUserId.TryGetValue(_userAccessor.User.UserId, out var lastUpdateByUserId)
                && lastUpdateByUserId != lastUserUpdateBeforeLock)
            {
                return;
            }
            
            await DoSyncActivitiesToJira(cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Uses only the accessor's user when present, otherwise every user from the database.
    /// </summary>
    private async Task DoSyncActivitiesToJira(CancellationToken cancellationToken = default)
    {
        var users = _userAccessor.HasValue
            ? [_userAccessor.User]
            : await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
        
        // In a multitenant background run each user is synced alone inside a scope built for that
        // user, so tenant-specific settings and data are read per user. Otherwise all users go
        // through one pass.
        if (!_userAccessor.HasValue && _multitenancySettings.Enabled)
        {
            foreach (var user in users)
            {
                var userContext = await _userContextFactory.CreateAsync(user, cancellationToken).ConfigureAwait(false);
                using (_userContextScopeFactory.Create(userContext))
                {
                    await DoSyncActivitiesToJiraForTenant([user], cancellationToken)
                        .ConfigureAwait(false);
                }
                // Bumped only after the user's pass returns. If a pass throws, the loop stops and
                // the remaining users are neither synced nor counted.
                _lastUpdateByUserId.AddOrUpdate(user.UserId, 1, (_, oldValue) => oldValue + 1);
            }   
        }
        else
        {
            await DoSyncActivitiesToJiraForTenant(users, cancellationToken)
                .ConfigureAwait(false);
            foreach (var user in users)
            {
                // Every user in the set is counted, including those skipped because sync is
                // disabled or they have no Jira account, since those cases return without
                // throwing.
                _lastUpdateByUserId.AddOrUpdate(user.UserId, 1, (_, oldValue) => oldValue + 1);
            }   
        }
    }

    /// <summary>
    /// Does the actual sync for one set of users under the current settings scope.
    /// </summary>
    private async Task DoSyncActivitiesToJiraForTenant(ServerUser[] users, CancellationToken cancellationToken)
    {
        var snapshot = _appSettings.GetSnapshot();
        // Missing Jira settings count as sync turned off.
        var syncToJira = snapshot.GetJiraSettings()?.SyncToJira == true;
        if (!syncToJira)
        {
            return;
        }

        // Users without a configured Jira account id are dropped here. An empty result ends the
        // pass before any Jira call.
        var jiraUserIdsByUsersIds = GetJiraUserIdByServerId(users);
        if (jiraUserIdsByUsersIds.Count == 0)
        {
            _logger.LogDebug("No Jira users configured");
            return;
        }

        try
        {
            // Everything from here sits in the try so the "ended" log line is written even when
            // reading the configuration or any later step throws.
            var isCloud = snapshot.GetJiraConfiguration(_secretProtector).IsCloud; 
            _logger.LogInformation("Jira sync started");
            var syncStart = Clock.DateTimeUtcNow();

            // Each distinct time zone id is resolved once per pass. An id the system does not know
            // makes FindSystemTimeZoneById throw, which aborts the whole pass.
            var timeZoneCache = new Dictionary<string, TimeZoneInfo>();
            var jiraUserByServerUserId =
                new Dictionary<int, JiraUserWithTimeZone>();
            foreach (var kv in jiraUserIdsByUsersIds)
            {
                var accountId = kv.Value;
                var jiraUser = await _dataProvider.GetUserDataByUserIdAsync(accountId, cancellationToken).ConfigureAwait(false);
                if (!timeZoneCache.TryGetValue(jiraUser.TimeZone, out var timeZone))
                {
                    timeZone = TimeZoneInfo.FindSystemTimeZoneById(jiraUser.TimeZone);
                    timeZoneCache[jiraUser.TimeZone] = timeZone;
                }

                jiraUserByServerUserId[kv.Key] = new JiraUserWithTimeZone(jiraUser.DisplayName, jiraUser.EmailAddress, jiraUser.JiraUserId, timeZone);
            }

            var syncStartDate = snapshot.GetJiraSyncStartDate();
            var today = Clock.Today();
            var maxSyncStartDate = today.AddDays(-MaxSyncDays);
            // Takes the later of the configured start and today minus MaxSyncDays. A missing start
            // date uses the capped date.
            var fromDate = !syncStartDate.HasValue || syncStartDate.Value < maxSyncStartDate ? maxSyncStartDate : syncStartDate.Value; 
            _logger.LogInformation($"Jira sync: Syncing from {fromDate}");

            // Queries the Jira-mapped users only, with the end bound one day past today.
            var daySummaryQuery = new TagDaySummaryQuery([..jiraUserByServerUserId.Keys], fromDate, today.AddDays(1));
            var daySummaries = await _daySummaryReader.GetAsync(daySummaryQuery,
                    jiraUserByServerUserId.ToDictionary(k => k.Key, v => v.Value.JiraUserId), cancellationToken)
                .ToArrayAsync(cancellationToken).ConfigureAwait(false);
            _logger.LogInformation($"Jira sync, syncing {daySummaries.Length} days summaries");
            
            var issueKeysFromBackend = await _dataProvider.GetIssueKeysWithWorklogsForRangeAsync(fromDate, today, cancellationToken)
                .ToArrayAsync(cancellationToken).ConfigureAwait(false);
            // Merges issues that already have worklogs in Jira with issues that have local time,
            // dropping null keys. An issue with time on only one side is still compared.
            HashSet<string> issueKeys =
                [..issueKeysFromBackend.Concat(daySummaries.Select(x => x.JiraIssueKey).Distinct().Where(x => x != null)!)];
            // An empty set is only logged; the pass continues so the report is still written.
            if (issueKeys.Count == 0)
            {
                _logger.LogInformation("Jira sync, no issues found with worklogs");
            }
            
            // The worklogs are read over a range widened by a day; those dated outside the synced
            // days have no local time to match, so they are left out rather than deleted.
            var allWorklogs = await _dataProvider.GetWorklogsAsync(fromDate, today, issueKeys, cancellationToken)
                .Where(t => t.Started.ToDateOnly() >= fromDate && t.Started.ToDateOnly() <= today).ToArrayAsync(cancellationToken).ConfigureAwait(false);
            // Reverse map from Jira account id to server user id. If two server users share one
            // account, the first in dictionary order wins.
            var cyveTorUserIdsByAccountIds = jiraUserByServerUserId
                .GroupBy(entry => entry.Value.JiraUserId)
                .ToDictionary(
                    group => group.Key,
                    group => group.First().Key);
            
            
            // Jira Server path: matches worklogs through stored ids and a comment marker instead
            // of external ids.
            if (!isCloud)
            {
                // Ids of worklogs already recorded as synced within the window.
                var cyveTorTimeEntriesIds = await _syncedTimeEntriesProvider.GetSyncedTimeEntryIdsAsync(fromDate, today, cancellationToken).ConfigureAwait(false);
                // On a non-cloud tracker, only worklogs whose ids are recorded as synced are kept, and
                // those of the synced users still marked " [CyveTor]" (added, but not yet recorded).
                // Every other worklog is left out of the updates.
                allWorklogs = allWorklogs.Where(t => cyveTorTimeEntriesIds.Contains(t.Id!.Value)
                    || t.Comment?.EndsWith(" [CyveTor]") == true && t.Author != null && cyveTorUserIdsByAccountIds.ContainsKey(t.Author.JiraUserId)).ToArray();
                //Jira Server doesn't support external ids, so we need to update the time entry comment with the CyveTor tag
                var notFullySynced = allWorklogs.Where(x => x.Comment?.EndsWith(" [CyveTor]") == true).ToArray();
                if (notFullySynced.Length != 0)
                {
                    // Tagged worklogs not yet recorded are saved with their date, id and owning
                    // server user. The indexer lookup cannot miss here because the filter above
                    // admitted them only when their author is in the reverse map.
                    var notSavedIds = notFullySynced
                        .Where(x => !cyveTorTimeEntriesIds.Contains(x.Id!.Value))
                        .Select(x => new JiraWorklogSave(x.Started.ToDateOnly(), x.Id!.Value, cyveTorUserIdsByAccountIds[x.Author?.JiraUserId!]))
                        .ToArray();
                    await _syncedTimeEntriesProvider.UpdateSyncedTimeEntriesAsync(notSavedIds, null, cancellationToken)
                        .ConfigureAwait(false);
                    // Each tagged worklog is then rewritten by the server updater in its user's
                    // time zone. A failure is logged and the loop moves on, so one bad worklog
                    // does not stop the others.
                    foreach (var worklog in notFullySynced)
                    {
                        try
                        {
                            var cyveTorUserId = cyveTorUserIdsByAccountIds[worklog.Author?.JiraUserId!];
                            await _jiraServerUpdater
                                .UpdateTimeEntryWithCyveTorTagAsync(worklog, cyveTorUserId, jiraUserByServerUserId[cyveTorUserId].TimeZone.MustNotBeNull(), cancellationToken)
                                .ConfigureAwait(false);
                        }
                        catch (Exception e)
                        {
                            _logger.LogWarning(e, "Failed to update time entry with CyveTor tag");
                        }
                    }

                    cyveTorTimeEntriesIds.UnionWith(notSavedIds.Select(x => x.WorklogId));
                }
            }

            // Builds the local entries to compare from the day summaries and issue keys. Missing
            // is passed on to the report below.
            var localTimeEntries = LocalTimeEntryFactory.CreateLocalTimeEntries(daySummaries, issueKeys);
            _logger.LogInformation($"Jira sync: Local time entries - entries: {localTimeEntries.Entries.Length}," +
                                   $" missing {localTimeEntries.Missing.Length}");

            // The cloud flag goes into update creation as well as the choice of updater below.
            var updates = UpdateFactory.CreateUpdates(isCloud, localTimeEntries.Entries, allWorklogs);
           
            JiraUpdateReport[] updateReports;
            // Both updaters take the same inputs and return reports in the same shape.
            if (isCloud)
            {
                updateReports =  await _jiraCloudUpdater.UpdateAsync(updates, cyveTorUserIdsByAccountIds, jiraUserByServerUserId, cancellationToken)
                    .ToArrayAsync(cancellationToken).ConfigureAwait(false);
            }
            else
            {
                updateReports =  await _jiraServerUpdater.UpdateAsync(updates, cyveTorUserIdsByAccountIds, jiraUserByServerUserId, cancellationToken)
                    .ToArrayAsync(cancellationToken).ConfigureAwait(false);
            }
            
            var syncEnd = Clock.DateTimeUtcNow();
            // The report carries the updates' results, the missing local entries and the UTC start
            // and end of the pass.
            await _syncReportService.WriteSyncReportAndSaveAsync(updateReports,
                localTimeEntries.Missing, syncStart,
                syncEnd, jiraUserByServerUserId, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _logger.LogInformation("Jira sync ended");
        }
    }

    /// <summary>
    /// Reads each user's own settings scope to find their Jira account id. Users without one are
    /// left out, and a repeated user id in the input would make Add throw.
    /// </summary>
    private Dictionary<int, string> GetJiraUserIdByServerId(ServerUser[] users)
    {
        var jiraUserIdByServerId = new Dictionary<int, string>();
        foreach (var user in users)
        {
            var jiraUser = _appSettings.GetSnapshot(SettingsScopes.User(user.UserId)).GetJiraUser(_secretProtector);
            if (jiraUser?.AccountId != null)
            {
                jiraUserIdByServerId.Add(user.UserId, jiraUser.AccountId);                
            }
        }

        return jiraUserIdByServerId;
    }
}
