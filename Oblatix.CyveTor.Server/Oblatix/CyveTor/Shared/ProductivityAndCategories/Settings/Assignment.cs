namespace Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;

/// <summary>
/// A category or productivity assigned by a user (the tenant; -1 without multitenancy) to an
/// application or web site, by its group key.
/// </summary>
public sealed record Assignment(string AssignmentId, int UserId, string GroupKey = "", int? CategoryId = null, ProductivityType? Productivity = null);
