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
}
