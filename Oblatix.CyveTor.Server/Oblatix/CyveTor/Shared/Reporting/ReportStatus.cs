namespace Oblatix.CyveTor.Shared.Reporting;

/// <summary>
/// How far a report of a timeline has got: the sequence of the last change it holds.
/// </summary>
public sealed record ReportStatus(string ReportName, string PublishKey, long? Sequence);
