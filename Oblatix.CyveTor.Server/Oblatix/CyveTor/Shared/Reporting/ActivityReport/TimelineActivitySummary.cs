using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// What the activity report holds of one timeline, by its publish key.
/// </summary>
public sealed record TimelineActivitySummary(string TimelinePublishKey)
{
    public DateTimeSeconds FirstActivityStartTime { get; init; }

    public DateTimeSeconds LastActivityEndTime { get; init; }
}
