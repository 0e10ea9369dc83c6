using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Shared.AutoTags;

/// <summary>
/// An activity of a timeline that auto-tag rules read.
/// </summary>
public interface IAutoTagSourceActivity
{
    Timeline Timeline { get; }
    string? Name { get; }
    DateTimeSeconds StartTime { get; }
    DateTimeSeconds EndTime { get; }
    ReportGroup? Group { get; }
    ReportGroupList? GroupList { get; }
    string? Notes { get; }
}
