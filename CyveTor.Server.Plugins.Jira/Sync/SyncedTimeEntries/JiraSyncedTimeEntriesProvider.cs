using CyveTor.Server.Plugins.Jira.Sync.Update;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace CyveTor.Server.Plugins.Jira.Sync.SyncedTimeEntries;

/// <summary>
/// The worklogs the sync wrote to Jira Server (which keeps no mark of its own), one document each,
/// its id "tenant user id/worklog id" (0 without multitenancy).
/// </summary>
public class JiraSyncedTimeEntriesProvider(DocumentDatabase documentDatabase, ITenantAccessor tenantAccessor, IMultitenancySettings multitenancySettings)
{
    private const string Collection = "JiraSyncedWorklogs";

    /// <summary>
    /// The ids of the worklogs written for days from <paramref name="from"/> to <paramref name="to"/>.
    /// </summary>
    public async Task<HashSet<int>> GetSyncedTimeEntryIdsAsync(DateOnly from, DateOnly to, CancellationToken cancellationToken)
    {
        var prefix = TenantPrefix;
        return await documentDatabase.GetAsync<JiraWorklogSave>(Collection, DocumentQuery.All, cancellationToken)
            .Where(a => a.Metadata.Id.StartsWith(prefix, StringComparison.Ordinal) && a.Content.Date >= from && a.Content.Date <= to)
            .Select(a => a.Content.WorklogId).ToHashSetAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
    }

    public async Task UpdateSyncedTimeEntriesAsync(JiraWorklogSave[] saved, int[]? deletedWorklogIds, CancellationToken cancellationToken)
    {
        foreach (var worklog in saved)
            await documentDatabase.SaveAsync(Collection, TenantPrefix + worklog.WorklogId, worklog, cancellationToken).ConfigureAwait(false);
        foreach (var worklogId in deletedWorklogIds ?? [])
            await documentDatabase.DeleteAsync(Collection, TenantPrefix + worklogId, cancellationToken).ConfigureAwait(false);
    }

    private string TenantPrefix => (multitenancySettings.Enabled ? tenantAccessor.Tenant.UserId : 0) + "/";
}
