namespace Oblatix.CyveTor.Server.ProductivityAndCategories;

/// <summary>
/// A category that applications and web sites are assigned to.
/// </summary>
public sealed record CategoryModel(int CategoryId, string Name);
