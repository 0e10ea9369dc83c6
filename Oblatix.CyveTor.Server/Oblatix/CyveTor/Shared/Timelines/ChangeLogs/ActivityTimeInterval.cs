using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

/// <summary>
/// When an activity started and ended, its "interval" field.
/// </summary>
public sealed record ActivityTimeInterval(DateTimeSeconds Start, DateTimeSeconds End)
{
    public const string FieldName = "interval";

    /// <summary>
    /// Null when the end lies before the start.
    /// </summary>
    public static ActivityTimeInterval? CreateValidOrNull(DateTime start, DateTime end)
        => end < start ? null : new ActivityTimeInterval(new DateTimeSeconds(start), new DateTimeSeconds(end));

    public KeyValuePair<string, object> CreateFieldValue() => new(FieldName, this);
}
