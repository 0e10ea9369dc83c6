/*
 * Converts a sync report item to and from its stored form, keeping durations as whole minutes.
 */
using Oblatix.CyveTor.Shared.Time;

namespace CyveTor.Server.Plugins.Scoro.Reporting.Database;

/// <summary>
/// A report item as stored, its durations in minutes.
/// </summary>
public record ScoroSyncReportItemDocument(ScoroUserReportDocument ScoroUser, CyveTorUserDocument CyveTorUser, string Tag, int EventId, DateOnly Date,
    long? OldDurationMinutes, long? NewDurationMinutes, string? Exception, DateTime SyncUtcTime)
{
    /// <summary>
    /// A missing old or new duration stays null rather than becoming zero.
    /// </summary>
    public static ScoroSyncReportItemDocument ToDocument(ScoroSyncReportItem item)
        => new(ScoroUserReportDocument.ToDocument(item.ScoroUser), CyveTorUserDocument.ToDocument(item.CyveTorUser), item.Tag, item.EventId, item.Date,
            item.OldDuration?.Minutes, item.NewDuration?.Minutes, item.Exception, item.SyncUtcTime);

    /// <summary>
    /// Rebuilds the item, converting the nested users back and wrapping the stored minutes in
    /// TimeSpanMinutes again.
    /// </summary>
    public ScoroSyncReportItem FromDocument()
        => new(ScoroUser.FromDocument(), CyveTorUser.FromDocument(), Tag, EventId, Date,
            OldDurationMinutes is { } old ? new TimeSpanMinutes(old) : null, NewDurationMinutes is { } minutes ? new TimeSpanMinutes(minutes) : null, Exception, SyncUtcTime);
}
