namespace Oblatix.CyveTor.Shared.Reporting;

/// <summary>
/// What a report group stands for, by the schema of its timeline.
/// </summary>
public enum ReportGroupType
{
    Activity,
    Application,
    Document,
    DocumentFolder,
    Tag
}
