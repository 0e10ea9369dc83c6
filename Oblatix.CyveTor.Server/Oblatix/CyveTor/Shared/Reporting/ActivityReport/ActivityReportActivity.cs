using Oblatix.CyveTor.Shared.AutoTags;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// An activity of a timeline as reports read it, with its group or group list.
/// </summary>
public sealed record ActivityReportActivity(int ActivityId, Timeline Timeline, string? Name, DateTimeSeconds StartTime, DateTimeSeconds EndTime) : IAutoTagSourceActivity
{
    public ReportGroup? Group { get; init; }

    public ReportGroupList? GroupList { get; init; }

    public int? GroupListId => GroupList?.GroupListId;

    /// <summary>
    /// The same group list across users' timelines: its key.
    /// </summary>
    public string? CommonGroupListId => GroupList?.Key;

    public bool? IsBillable { get; init; }

    public string? Notes { get; init; }

    /// <summary>
    /// False for time the device recorded as idle.
    /// </summary>
    public bool IsActive { get; init; } = true;

    /// <summary>
    /// The timeline's type (translated where a text exists), the group's name and the notes.
    /// </summary>
    public string GetDetailsDescription(ITranslation translation)
    {
        var schemaName = Timeline.Schema?.Type.Name ?? "";
        return string.Join(" - ", new[] { translation.Mapper.GetValueOrDefault(schemaName) ?? schemaName, Group?.Name, Notes }
            .Where(a => !string.IsNullOrEmpty(a)));
    }
}
