/*
 * Keeps Jira sync reports as documents in one collection. The tenant's user id, or 0 without
 * multitenancy, prefixes every document id, so each tenant sees only its own reports. Get, save
 * and the deletes all build ids with the same prefix, and reading always loads the whole
 * collection and filters it.
 */
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace CyveTor.Server.Plugins.Jira.Reporting.Database;

/// <summary>
/// The sync reports, one document each, its id "tenant user id/report id" (0 without multitenancy).
/// </summary>
public class JiraSyncReportDatabase(DocumentDatabase documentDatabase, ITenantAccessor tenantAccessor, IMultitenancySettings multitenancySettings)
{
    private const string Collection = "JiraSyncReports";

    public async Task<JiraSyncReport[]> GetAllAsync(CancellationToken cancellationToken)
    {
        // The trailing slash in the prefix keeps tenant 1's "1/" from matching tenant 12's "12/3".
        var prefix = TenantPrefix;
        // Every report in the collection is read and filtered in memory, then sorted by numeric
        // id.
        return await documentDatabase.GetAsync<JiraSyncReport>(Collection, DocumentQuery.All, cancellationToken)
            .Where(a => a.Metadata.Id.StartsWith(prefix, StringComparison.Ordinal)).Select(a => a.Content).OrderBy(a => a.Id)
            .ToArrayAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<JiraSyncReport?> GetAsync(int id, CancellationToken cancellationToken)
        => (await GetAllAsync(cancellationToken).ConfigureAwait(false)).FirstOrDefault(a => a.Id == id);

    /// <summary>
    /// A new report (id 0) gets the next id.
    /// </summary>
    public async Task SaveAsync(JiraSyncReport report, CancellationToken cancellationToken)
    {
        if (report.Id == 0)
            report = report with { Id = (await GetAllAsync(cancellationToken).ConfigureAwait(false)).Select(a => a.Id).DefaultIfEmpty().Max() + 1 };
        await documentDatabase.SaveAsync(Collection, TenantPrefix + report.Id, report, cancellationToken).ConfigureAwait(false);
    }

    public Task DeleteAsync(int id, CancellationToken cancellationToken) => documentDatabase.DeleteAsync(Collection, TenantPrefix + id, cancellationToken);

    public async Task DeleteAllForTenantAsync(CancellationToken cancellationToken)
    {
        // All the tenant's reports are loaded first, then deleted one by one.
        foreach (var report in await GetAllAsync(cancellationToken).ConfigureAwait(false))
            await DeleteAsync(report.Id, cancellationToken).ConfigureAwait(false);
    }

    private string TenantPrefix => (multitenancySettings.Enabled ? tenantAccessor.Tenant.UserId : 0) + "/";
}
