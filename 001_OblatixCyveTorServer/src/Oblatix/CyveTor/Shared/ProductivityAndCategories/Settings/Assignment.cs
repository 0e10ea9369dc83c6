namespace Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;

/// <summary>
/// A category or productivity assigned by a user.
/// </summary>
public sealed record Assignment(string AssignmentId, int UserId);
