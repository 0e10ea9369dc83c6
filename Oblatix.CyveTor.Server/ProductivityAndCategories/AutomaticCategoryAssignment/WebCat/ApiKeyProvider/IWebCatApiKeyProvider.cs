namespace Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;

/// <summary>
/// The API key of the categorisation service, or null when there is none.
/// </summary>
public interface IWebCatApiKeyProvider
{
    Task<string?> GenerateApiKey();
}
