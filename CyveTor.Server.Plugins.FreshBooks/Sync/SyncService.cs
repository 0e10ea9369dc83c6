using CyveTor.Server.Plugins.FreshBooks.DataAccess;
using CyveTor.Server.Plugins.FreshBooks.DataAccess.Models;
using CyveTor.Server.Plugins.FreshBooks.Reporting;
using CyveTor.Server.Plugins.FreshBooks.Settings;
using CyveTor.Server.Plugins.FreshBooks.Sync.TagDaySummaries;
using CyveTor.Server.Plugins.FreshBooks.Sync.Update;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Plugins.FreshBooks.Sync;

/// <summary>
/// Brings the FreshBooks time entries of the last <see cref="SyncDays"/> days in line with the time
/// tagged with FreshBooks tags: one entry per user, project or service and day, with the note
/// <see cref="Note"/> (entries without it are the users' own and stay as they are). The FreshBooks
/// users are the projects' members whose email is a server user's name; with multitenancy each
/// tenant syncs its own time. Tags whose project or service is gone go to the report as missing.
/// </summary>
public class SyncService(DataProvider dataProvider, TagDaySummaryReader tagDaySummaryReader, SyncReportService syncReportService, GlobalAppSettings appSettings,
    IPluginSecretProtector secretProtector, IUserDatabase userDatabase, IMultitenancySettings multitenancySettings, UserContextFactory userContextFactory,
    IUserContextScopeFactory userContextScopeFactory, ILogger<SyncService> logger)
{
    public const string Note = "CyveTor";
    private const int SyncDays = 31;
    private readonly SingleInstanceTask _singleInstanceTask = new();

    /// <returns>Whether it ran: not while another sync runs.</returns>
    public Task<bool> SyncAsync(CancellationToken cancellationToken = default) => _singleInstanceTask.ExecuteIfNotRunningAsync(async () =>
    {
        if (!multitenancySettings.Enabled)
        {
            await SyncTenantAsync(null, cancellationToken).ConfigureAwait(false);
            return;
        }

        foreach (var user in await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false))
        {
            var userContext = await userContextFactory.CreateAsync(user, cancellationToken).ConfigureAwait(false);
            using (userContextScopeFactory.Create(userContext))
                await SyncTenantAsync(user, cancellationToken).ConfigureAwait(false);
        }
    }, true);

    private async Task SyncTenantAsync(ServerUser? tenant, CancellationToken cancellationToken)
    {
        if (appSettings.GetSnapshot().GetFreshBooksAdminUser(secretProtector)?.RefreshToken == null)
            return;
        var syncStartUtcTime = Clock.DateTimeUtcNow();
        var projects = await dataProvider.GetProjectsAsync(cancellationToken).ToArrayAsync(cancellationToken).ConfigureAwait(false);
        var projectsByIds = projects.SelectMany(p => p.Services.Select(s => new ProjectAndService(p, s)).Prepend(new ProjectAndService(p, null)))
            .ToDictionary(a => new ProjectServiceIdsKey(a.Project.Id, a.Service?.Id));
        var membersByEmail = projects.SelectMany(a => a.Members ?? []).Where(a => !a.Email.IsNullOrEmpty())
            .DistinctBy(a => a.Email!.ToLowerInvariant()).ToDictionary(a => a.Email!, StringComparer.OrdinalIgnoreCase);
        var users = tenant != null ? [tenant] : await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
        var freshBooksUsersByServerUserId = users.Where(a => membersByEmail.ContainsKey(a.Username))
            .ToDictionary(a => a.UserId, a => new FreshBooksReportUser(membersByEmail[a.Username].Id, a.Username));

        var to = Clock.Today();
        var from = to.AddDays(1 - SyncDays);
        var summaries = await tagDaySummaryReader.GetAsync(freshBooksUsersByServerUserId, from, to, cancellationToken).ConfigureAwait(false);
        var missing = summaries.Where(a => !projectsByIds.ContainsKey(new ProjectServiceIdsKey(a.ProjectId!.Value, a.ServiceId))).ToArray();
        var identityIds = freshBooksUsersByServerUserId.Values.Select(a => a.UserId).ToHashSet();
        var timeEntries = await dataProvider.GetTimeEntriesAsync(from.ToDateTime(TimeOnly.MinValue), to.ToDateTime(TimeOnly.MaxValue), cancellationToken)
            .Where(a => a.Note == Note && identityIds.Contains(a.IdentityId) && projectsByIds.ContainsKey(new ProjectServiceIdsKey(a.ProjectId, a.ServiceId)))
            .ToArrayAsync(cancellationToken).ConfigureAwait(false);

        var reports = new List<FreshBooksUpdateReport>();
        foreach (var update in CreateUpdates(summaries.Except(missing), timeEntries))
            reports.Add(await UpdateAsync(update, cancellationToken).ConfigureAwait(false));
        await syncReportService.WriteSyncReportAndSaveAsync([.. reports], missing, projectsByIds, freshBooksUsersByServerUserId, syncStartUtcTime,
            Clock.DateTimeUtcNow(), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The tagged time of each user, project or service and day against its entry: a new entry, a
    /// changed duration, or the entry deleted when nothing is tagged any more (as are extra entries).
    /// </summary>
    private static IEnumerable<FreshBooksUpdate> CreateUpdates(IEnumerable<TagDaySummary> summaries, FreshBooksTimeEntry[] timeEntries)
    {
        var timeEntriesByKey = timeEntries.ToLookup(a => (a.IdentityId, a.ProjectId, a.ServiceId, a.StartedAt.ToDateOnly()));
        var secondsByKey = summaries.GroupBy(a => (a.FreshBooksUserId, a.ProjectId!.Value, a.ServiceId, a.Date))
            .ToDictionary(a => a.Key, a => (int)a.Sum(b => b.Duration.Minutes) * 60);
        foreach (var ((identityId, projectId, serviceId, date), seconds) in secondsByKey)
        {
            var before = timeEntriesByKey[(identityId, projectId, serviceId, date)].FirstOrDefault();
            // A new entry starts at noon UTC, which is the same day in most time zones.
            var after = new FreshBooksTimeEntry(before?.Id, identityId, projectId, serviceId, before?.StartedAt ?? date.ToDateTime(new TimeOnly(12, 0), DateTimeKind.Utc),
                seconds, before?.Billable ?? false, Note);
            if (before?.DurationInSeconds != seconds)
                yield return new FreshBooksUpdate(before, after);
        }

        foreach (var group in timeEntriesByKey)
        foreach (var timeEntry in group.Skip(secondsByKey.ContainsKey(group.Key) ? 1 : 0))
            yield return new FreshBooksUpdate(timeEntry, null);
    }

    private async Task<FreshBooksUpdateReport> UpdateAsync(FreshBooksUpdate update, CancellationToken cancellationToken)
    {
        try
        {
            if (update.After == null)
                await dataProvider.DeleteTimeEntryAsync(update.Before!.Id!.Value, cancellationToken).ConfigureAwait(false);
            else if (update.Before == null)
                update = update with { After = await dataProvider.CreateTimeEntryAsync(update.After, cancellationToken).ConfigureAwait(false) };
            else
                await dataProvider.UpdateTimeEntryAsync(update.After, cancellationToken).ConfigureAwait(false);
            return new FreshBooksUpdateReport(update, null, Clock.DateTimeUtcNow());
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "FreshBooks time entry of identity {IdentityId} not synced.", (update.Before ?? update.After)!.IdentityId);
            return new FreshBooksUpdateReport(update, ex, Clock.DateTimeUtcNow());
        }
    }
}
