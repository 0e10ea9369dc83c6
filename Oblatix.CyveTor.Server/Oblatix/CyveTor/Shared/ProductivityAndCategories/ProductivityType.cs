namespace Oblatix.CyveTor.Shared.ProductivityAndCategories;

/// <summary>
/// The productivity assigned to an application or web site.
/// </summary>
public enum ProductivityType
{
    Neutral,
    Productive,
    Unproductive
}
