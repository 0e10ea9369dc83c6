namespace Oblatix.CyveTor.Shared.Timelines;

/// <summary>
/// A user's timeline of activities, by its key.
/// </summary>
public sealed record Timeline(string TimelineKey, int UserId);
