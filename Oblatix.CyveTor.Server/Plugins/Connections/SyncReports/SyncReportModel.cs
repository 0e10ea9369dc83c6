using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Plugins.Connections.SyncReports;

/// <summary>
/// One sync run: when, how long, how many tags it synced and how many failed.
/// </summary>
public record SyncReportModel(int Id, DateTime SyncStartUtcTime, DateTime SyncEndUtcTime, TimeSpanSeconds SyncDuration,
    int NumberOfTags, int NumberOfErrors);
