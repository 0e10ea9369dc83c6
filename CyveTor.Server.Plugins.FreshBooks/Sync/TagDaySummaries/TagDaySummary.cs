using Oblatix.CyveTor.Shared.Time;

namespace CyveTor.Server.Plugins.FreshBooks.Sync.TagDaySummaries;

/// <summary>
/// A FreshBooks user's time tagged with a FreshBooks tag on a day, with the ids the tag names.
/// </summary>
public record TagDaySummary(int FreshBooksUserId, string Tag, int? ProjectId, int? ServiceId, DateOnly Date, TimeSpanMinutes Duration);
