using Oblatix.CyveTor.Shared.TimeProviders;

namespace CyveTor.Server.Plugins.Scoro.Reporting.Database;

/// <summary>
/// One sync run: when it ran, when the report was written, and its items.
/// </summary>
public record ScoroSyncReport(int Id, DateTime SentUtcTime, DateTime SyncStartUtcTime, DateTime SyncEndUtcTime, ScoroSyncReportItem[] SyncReportItems)
{
    /// <summary>
    /// A report not yet saved: the database gives it its id.
    /// </summary>
    public static ScoroSyncReport CreateNew(ScoroSyncReportItem[] items, DateTime syncStartUtcTime, DateTime syncEndUtcTime)
        => new(0, Clock.DateTimeUtcNow(), syncStartUtcTime, syncEndUtcTime, items);
}
