using Oblatix.CyveTor.Shared.Time;

namespace CyveTor.Server.Plugins.Scoro.Sync.TagDaySummaries;

/// <summary>
/// A Scoro user's time on a tag in a day.
/// </summary>
public record TagDaySummary(int ScoroUserId, string Tag, DateOnly Date, TimeSpanMinutes Duration);
