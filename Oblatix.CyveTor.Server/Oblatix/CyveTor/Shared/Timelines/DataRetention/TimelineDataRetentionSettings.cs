namespace Oblatix.CyveTor.Shared.Timelines.DataRetention;

/// <summary>
/// Whether the clients delete timeline data older than the retention period (days).
/// </summary>
public record TimelineDataRetentionSettings(bool? Enabled, int? RetentionPeriod);
