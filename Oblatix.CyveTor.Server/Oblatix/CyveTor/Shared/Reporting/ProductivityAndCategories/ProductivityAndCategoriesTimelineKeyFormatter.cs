namespace Oblatix.CyveTor.Shared.Reporting.ProductivityAndCategories;

/// <summary>
/// The key of a user's generated productivity or categories timeline.
/// </summary>
public static class ProductivityAndCategoriesTimelineKeyFormatter
{
    public static string Format(string timelineType, int userId) => $"{timelineType}/{userId}";
}
