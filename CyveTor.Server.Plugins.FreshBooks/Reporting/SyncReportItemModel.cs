using Oblatix.CyveTor.Shared.Time;

namespace CyveTor.Server.Plugins.FreshBooks.Reporting;

/// <summary>
/// One time entry of a sync report: whose, which task, the day, the durations before and after and
/// the error if it failed.
/// </summary>
public class SyncReportItemModel(string freshBooksUser, string cyveTorUser, string tag, DateOnly tagDate, TimeSpanMinutes? oldDuration,
    TimeSpanMinutes? newDuration, string? syncErrorMessage, DateTime syncUtcTime)
{
    public string FreshBooksUser { get; } = freshBooksUser;
    public string CyveTorUser { get; } = cyveTorUser;
    public string Tag { get; } = tag;
    public DateOnly TagDate { get; } = tagDate;
    public TimeSpanMinutes? OldDuration { get; } = oldDuration;
    public TimeSpanMinutes? NewDuration { get; } = newDuration;
    public string? SyncErrorMessage { get; } = syncErrorMessage;
    public DateTime SyncUtcTime { get; } = syncUtcTime;
}
