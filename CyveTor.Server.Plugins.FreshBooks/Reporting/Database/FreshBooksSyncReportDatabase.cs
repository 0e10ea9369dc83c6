/*
 * Stores FreshBooks sync reports as documents keyed by their id, in a separate collection per
 * tenant when multitenancy is on. A lookup by id loads the whole collection and filters it in
 * memory.
 */
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace CyveTor.Server.Plugins.FreshBooks.Reporting.Database;

/// <summary>
/// The sync reports, one document each by id, in a collection of the tenant's with multitenancy.
/// </summary>
public class FreshBooksSyncReportDatabase(DocumentDatabase documentDatabase, IMultitenancySettings multitenancySettings, ITenantAccessor tenantAccessor)
{
    /// <summary>
    /// The current tenant's UserId is appended, which gives each tenant its own collection name.
    /// </summary>
    private string Collection => multitenancySettings.Enabled ? $"FreshBooksSyncReports/{tenantAccessor.Tenant.UserId}" : "FreshBooksSyncReports";

    public async Task<FreshBooksSyncReport[]> GetAllAsync(CancellationToken cancellationToken)
        => await documentDatabase.GetAsync<FreshBooksSyncReport>(Collection, DocumentQuery.All, cancellationToken).Select(a => a.Content)
            .ToArrayAsync(cancellationToken).ConfigureAwait(false);

    public async Task<FreshBooksSyncReport?> GetAsync(int id, CancellationToken cancellationToken)
        => (await GetAllAsync(cancellationToken).ConfigureAwait(false)).FirstOrDefault(a => a.Id == id);

    /// <summary>
    /// A new report gets the next id.
    /// </summary>
    public async Task SaveAsync(FreshBooksSyncReport report, CancellationToken cancellationToken)
    {
        // Id 0 marks a new report, which gets the highest stored id plus one. For example, stored
        // ids 1, 2 and 5 give 6, and an empty collection gives 0 + 1 = 1.
        if (report.Id == 0)
            report = report with { Id = (await GetAllAsync(cancellationToken).ConfigureAwait(false)).Select(a => a.Id).DefaultIfEmpty().Max() + 1 };
        await documentDatabase.SaveAsync(Collection, report.Id.ToString(), report, cancellationToken).ConfigureAwait(false);
    }

    public Task DeleteAsync(int id, CancellationToken cancellationToken) => documentDatabase.DeleteAsync(Collection, id.ToString(), cancellationToken);
}
