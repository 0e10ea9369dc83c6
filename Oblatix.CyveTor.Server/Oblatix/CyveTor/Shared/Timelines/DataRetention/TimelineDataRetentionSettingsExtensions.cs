/*
 * Callers always get a settings object from the snapshot, never null, so they need only test its
 * two values.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Timelines.DataRetention;

public static class TimelineDataRetentionSettingsExtensions
{
    /// <summary>
    /// "timeline.dataRetention", unset (null values) by default.
    /// </summary>
    public static TimelineDataRetentionSettings GetTimelineDataRetentionSettings(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<TimelineDataRetentionSettings>("timeline.dataRetention") ?? new TimelineDataRetentionSettings(null, null);
}
