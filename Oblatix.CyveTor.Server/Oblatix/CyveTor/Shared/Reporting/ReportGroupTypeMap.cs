using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

namespace Oblatix.CyveTor.Shared.Reporting;

public static class ReportGroupTypeMap
{
    /// <summary>
    /// The group type of a timeline schema's groups, or of its folders for the folder entity type;
    /// for another schema the fallback, else <see cref="ReportGroupType.Activity"/>.
    /// </summary>
    public static ReportGroupType GetGroupType(string? schemaName, string? entityType, ReportGroupType? fallback) => schemaName switch
    {
        "CyveTor/Applications" => ReportGroupType.Application,
        "CyveTor/Documents" => entityType == EntityTypes.Folder ? ReportGroupType.DocumentFolder : ReportGroupType.Document,
        "CyveTor/Tags" or "CyveTor/AutoTags" => ReportGroupType.Tag,
        _ => fallback ?? ReportGroupType.Activity
    };
}
