namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// A group of a timeline as reports show it: an application, a document, a tag...
/// </summary>
public sealed record ReportGroup(string Key, string? Name, string? Color, bool SkipColor, string? Icon16, ReportGroupType ReportGroupType)
{
    public bool IsBillable { get; init; }

    /// <summary>
    /// The same group across users' timelines: its key.
    /// </summary>
    public string CommonId => Key;
}
