namespace Oblatix.CyveTor.Server.ProductivityAndCategories;

/// <summary>
/// Whether productivity or categories are assigned to anything, so that their timelines exist.
/// </summary>
public sealed record ProductivityAssignments(bool IsProductivityDefined, bool IsCategoriesDefined);
