namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// A combination of groups, such as a tag combination, as reports show it.
/// </summary>
public sealed record ReportGroupList(int GroupListId, string Key, string? Color, ReportGroup[] Groups, ReportGroupType ReportGroupType);
