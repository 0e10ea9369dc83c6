namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries;

/// <summary>
/// The timelines a report reads, and the type of the groups it reports.
/// </summary>
public sealed record ReportQuery(string[] TimelineKeys, ReportGroupType GroupType);
