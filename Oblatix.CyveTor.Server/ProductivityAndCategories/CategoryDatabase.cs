/*
 * Stores categories in the document database, one document per category with its id as the
 * document id.
 */
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories;

/// <summary>
/// The categories, one document each by id.
/// </summary>
public class CategoryDatabase(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    private const string Collection = "Categories";

    /// <summary>
    /// Returns a new list on each call. Callers may add to it, as the automatic assignment does
    /// when it creates categories.
    /// </summary>
    public async Task<List<CategoryModel>> GetAllAsync(CancellationToken cancellationToken)
    {
        var categories = new List<CategoryModel>();
        await foreach (var document in documentDatabase.GetAsync<CategoryModel>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            categories.Add(document.Content);
        return categories;
    }

    /// <summary>
    /// The document id is the category id in invariant-free ToString form, so id 8 is stored as
    /// "8".
    /// </summary>
    public Task SaveAsync(CategoryModel category, CancellationToken cancellationToken)
        => documentDatabase.SaveAsync(Collection, category.CategoryId.ToString(), category, cancellationToken);
}
