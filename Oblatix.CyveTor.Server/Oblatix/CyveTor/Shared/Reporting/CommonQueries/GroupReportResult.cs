namespace Oblatix.CyveTor.Shared.Reporting.CommonQueries;

/// <summary>
/// A group with the hours its activities took.
/// </summary>
public sealed record GroupReportResult(string Key, string? Name, ReportGroupType ReportGroupType, string? IconHash, string? Color, double TotalHours);
