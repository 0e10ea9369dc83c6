using Oblatix.CyveTor.Shared.AutoTags;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Shared.Timelines;

/// <summary>
/// A user's timeline of activities, by its key; its activities are reported under its publish key,
/// and its environment is the device it comes from.
/// </summary>
public sealed record Timeline(string TimelineKey, int UserId)
{
    public int OwnerId => UserId;

    public string? EnvironmentId { get; init; }

    public string PublishKey { get; init; } = TimelineKey;

    public ChangeLogSchema Schema { get; init; }

    public string? Name { get; init; }

    /// <summary>
    /// The outside source the timeline's data comes from; null for the server's own data.
    /// </summary>
    public string? Source { get; init; }

    public bool Private { get; init; }

    /// <summary>
    /// The sequence of the last change of the change log.
    /// </summary>
    public long LastSequence { get; init; }

    public DateTime UpdatedUtcTime { get; init; }

    /// <summary>
    /// An auto-tag timeline's rule sets, and the user's own part of its settings; null elsewhere.
    /// </summary>
    public AutoTagSettings? AutoTagSettings { get; init; }

    public AutoTagPrivateSettings? AutoTagPrivateSettings { get; init; }

    /// <summary>
    /// The last change of the change log; null before the first.
    /// </summary>
    public ChangeId? GetLastChangeId() => LastSequence == 0 ? null : new ChangeId(LastSequence);
}
