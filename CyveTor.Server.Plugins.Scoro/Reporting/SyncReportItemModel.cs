using Oblatix.CyveTor.Shared.Time;

namespace CyveTor.Server.Plugins.Scoro.Reporting;

/// <summary>
/// One item of a sync report as shown: who, which task and day, the time before and after, and
/// the error if the item failed.
/// </summary>
public record SyncReportItemModel(string ScoroUserText, string CyveTorUserText, string ScoroTaskText, DateOnly TagDate,
    TimeSpanSeconds? OldDuration, TimeSpanSeconds? NewDuration, string? Exception, DateTime SyncUtcTime);
