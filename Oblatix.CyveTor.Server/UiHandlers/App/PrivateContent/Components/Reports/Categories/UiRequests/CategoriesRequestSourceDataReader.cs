namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

/// <summary>
/// Reads the source data of the categories report requests; registered by RegisterUiHandlers, no handler here calls it yet.
/// </summary>
public class CategoriesRequestSourceDataReader
{
}
