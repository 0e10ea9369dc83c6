namespace Oblatix.CyveTor.Server.ProductivityAndCategories;

/// <summary>
/// The productivity and category assignments. None are kept yet, so neither is defined.
/// </summary>
public class ProductivityAssignmentsReader
{
    public Task<ProductivityAssignments> GetAsync(CancellationToken cancellationToken) => Task.FromResult(new ProductivityAssignments(false, false));
}
