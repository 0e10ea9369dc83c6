using Oblatix.CyveTor.Shared.TimeProviders;

namespace CyveTor.Server.Plugins.FreshBooks.Reporting.Database;

/// <summary>
/// A sync run with its items; the id is given when it is first saved.
/// </summary>
public record FreshBooksSyncReport(int Id, DateTime SentUtcTime, DateTime SyncStartUtcTime, DateTime SyncEndUtcTime, FreshBooksSyncReportItem[] SyncReportItems)
{
    public static FreshBooksSyncReport CreateNew(FreshBooksSyncReportItem[] items, DateTime syncStartUtcTime, DateTime syncEndUtcTime)
        => new(0, Clock.DateTimeUtcNow(), syncStartUtcTime, syncEndUtcTime, items);
}
