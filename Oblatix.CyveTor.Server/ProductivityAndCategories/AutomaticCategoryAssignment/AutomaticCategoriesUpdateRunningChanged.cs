namespace Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment;

/// <summary>
/// An automatic category assignment run started or ended.
/// </summary>
public sealed class AutomaticCategoriesUpdateRunningChanged(bool isRunning)
{
    public bool IsRunning { get; } = isRunning;
}
