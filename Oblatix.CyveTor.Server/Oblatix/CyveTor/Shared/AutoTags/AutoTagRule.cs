namespace Oblatix.CyveTor.Shared.AutoTags;

/// <summary>
/// The activities of the owner's timelines of a schema that the query holds for; an empty query
/// holds for all of them.
/// </summary>
public sealed record AutoTagRule(AutoTagRuleTimeline Timeline, string? Query, DateTime CreatedUtc);
