namespace Oblatix.CyveTor.Shared.AutoTags;

/// <summary>
/// The timelines a rule reads: those of the schema.
/// </summary>
public sealed record AutoTagRuleTimeline(string SchemaName);
