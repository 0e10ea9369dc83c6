/*
 * Turns one activity timeline into a WorkTimeline whose three time lists are filled by the
 * timeline's schema. A list the schema doesn't match stays empty, so when many timelines are
 * joined only the matching times add up.
 */
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.Activities;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

/// <summary>
/// A timeline's times sorted into work, tagged and computer-usage time.
/// </summary>
public sealed record WorkTimeline(int OwnerId, string? EnvironmentId, WorkTimelineTimes Times)
{
    public static WorkTimeline Create(ActivityTimeTimeline timeline, DayStartShift dayStartShift, ServerActiveTimeSettings activeTimeSettings)
    {
        // Which schemas count as work is decided by the configured active time source's filter,
        // not fixed here.
        var isWork = activeTimeSettings.Source.GetTimelineSchemaFilter()(timeline.SchemaName);
        var isTag = timeline.SchemaName == ChangeLogSchemas.Tag.Type.Name || timeline.SchemaName == ChangeLogSchemas.AutoTag.Type.Name;
        var isComputerUsage = timeline.SchemaName == ChangeLogSchemas.ComputerUsage.Type.Name;
        // Overlapping times are merged first, so each list holds ordered, disjoint intervals.
        var times = timeline.Times.Union();
        // A timeline that isn't work, or has no activity, gets MaxValue as its first date and
        // MinValue as its last. This leaves a later Min or Max over several timelines unchanged.
        return new WorkTimeline(timeline.OwnerId, timeline.EnvironmentId, new WorkTimelineTimes(
            isWork ? times : [],
            isTag ? times : [],
            isComputerUsage ? times : [],
            isWork && timeline.FirstActivityStartTime is { } first ? first.ShiftedStartDate(dayStartShift) : DateOnly.MaxValue,
            isWork && timeline.LastActivityEndTime is { } last ? last.ShiftedEndDate(dayStartShift) : DateOnly.MinValue));
    }
}
