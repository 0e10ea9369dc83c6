/*
 * Reports whether any assignment sets a productivity value and whether any sets a category.
 */
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories;

/// <summary>
/// Whether any productivity or category is assigned.
/// </summary>
public class ProductivityAssignmentsReader(AssignmentUpdaterFactory assignmentUpdaterFactory)
{
    public async Task<ProductivityAssignments> GetAsync(CancellationToken cancellationToken)
    {
        var assignments = await assignmentUpdaterFactory.GetAllAsync(cancellationToken).ConfigureAwait(false);
        // Both flags are false when there are no assignments. One assignment can set both.
        return new ProductivityAssignments(assignments.Any(a => a.Productivity != null), assignments.Any(a => a.CategoryId != null));
    }
}
