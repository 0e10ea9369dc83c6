using Oblatix.CyveTor.Shared.Time;

namespace CyveTor.Server.Plugins.Scoro.Reporting.Database;

/// <summary>
/// One time entry a sync changed, or one day's time on a tag without a Scoro task (EventId 0, with
/// the error).
/// </summary>
public class ScoroSyncReportItem(ScoroReportUser scoroUser, CyveTorUser cyveTorUser, string tag, int eventId, DateOnly date,
    TimeSpanMinutes? oldDuration, TimeSpanMinutes? newDuration, string? exception, DateTime syncUtcTime)
{
    public ScoroReportUser ScoroUser { get; } = scoroUser;

    public CyveTorUser CyveTorUser { get; } = cyveTorUser;

    public string Tag { get; } = tag;

    public int EventId { get; } = eventId;

    public DateOnly Date { get; } = date;

    public TimeSpanMinutes? OldDuration { get; } = oldDuration;

    public TimeSpanMinutes? NewDuration { get; } = newDuration;

    public string? Exception { get; } = exception;

    public DateTime SyncUtcTime { get; } = syncUtcTime;
}
