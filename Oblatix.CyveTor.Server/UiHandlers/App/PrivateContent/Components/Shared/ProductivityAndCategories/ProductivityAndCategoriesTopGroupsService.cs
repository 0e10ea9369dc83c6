namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.ProductivityAndCategories;

/// <summary>
/// The top groups of the productivity and categories reports; registered by RegisterUiHandlers, no handler here calls it yet.
/// </summary>
public class ProductivityAndCategoriesTopGroupsService
{
}
