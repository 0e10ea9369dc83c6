/*
 * Stores sync reports as documents in one collection keyed by the report id, and reads them all
 * back sorted by id.
 */
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.DocumentDb;

namespace CyveTor.Server.Plugins.Scoro.Reporting.Database;

/// <summary>
/// The sync reports, one document each by id; a new report gets the next id.
/// </summary>
public class ScoroSyncReportDatabase(DocumentDatabase documentDatabase)
{
    private const string Collection = "ScoroSyncReports";
    /// <summary>
    /// Serializes saves so that two new reports cannot read the same highest id and take the same
    /// number.
    /// </summary>
    private readonly AsyncLock _saveLock = new();

    public async Task<ScoroSyncReport[]> GetAllAsync(CancellationToken cancellationToken)
    {
        var reports = new List<ScoroSyncReport>();
        await foreach (var document in documentDatabase.GetAsync<ScoroSyncReportDocument>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            reports.Add(document.Content.FromDocument());
        return reports.OrderBy(a => a.Id).ToArray();
    }

    /// <summary>
    /// Loads every report and picks the one with this id, or null when none has it.
    /// </summary>
    public async Task<ScoroSyncReport?> GetAsync(int id, CancellationToken cancellationToken)
        => (await GetAllAsync(cancellationToken).ConfigureAwait(false)).SingleOrDefault(a => a.Id == id);

    public async Task SaveAsync(ScoroSyncReport report, CancellationToken cancellationToken)
    {
        using var _ = await _saveLock.LockAsync(cancellationToken).ConfigureAwait(false);
        // Id 0 marks a new report. It gets the highest stored id plus one, or 1 when the
        // collection is empty, so stored ids 1, 2 and 5 lead to 6.
        if (report.Id == 0)
            report = report with { Id = (await GetAllAsync(cancellationToken).ConfigureAwait(false)).Select(a => a.Id).DefaultIfEmpty().Max() + 1 };
        // A report with an existing id overwrites that document.
        await documentDatabase.SaveAsync(Collection, report.Id.ToString(), ScoroSyncReportDocument.ToDocument(report), cancellationToken).ConfigureAwait(false);
    }

    public Task DeleteAsync(int id, CancellationToken cancellationToken)
        => documentDatabase.DeleteAsync(Collection, id.ToString(), cancellationToken);
}
