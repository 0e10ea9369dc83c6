/*
 * Turns per-category times into donut chart slices. Times are summed per category and ordered by
 * the category's position in the given order. Each slice is named from the category list, gets the
 * default tag colour, a percentage of the total and a formatted duration.
 */
using Oblatix.CyveTor.Server.DataExport;
using Oblatix.CyveTor.Server.ProductivityAndCategories;
using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

/// <summary>
/// Each category's share of the categorised time, in the categories' order.
/// </summary>
public sealed record CategoriesDonutChartModel(CategoriesDonutChartValue[] Values)
{
    /// <summary>
    /// Null without any categorised time.
    /// </summary>
    public static CategoriesDonutChartModel? Create(UserHourGroupTime<int>[] times, IReadOnlyList<CategoryModel> categories, int[] categoryOrder,
        ITranslation translation, string decimalSeparator, TimeSpanFormat timeSpanFormat)
    {
        var total = times.Sum(a => a.TotalTime);
        if (total == TimeSpanSeconds.Zero)
            return null;
        // A category missing from categoryOrder gets index -1 and sorts first, and an unknown id
        // takes the translated unknown name. Percentages are rounded to one decimal: 90 of 360
        // seconds gives 25.0.
        return new(times.GroupBy(a => a.Group).OrderBy(a => Array.IndexOf(categoryOrder, a.Key))
            .Select(a => (CategoryId: a.Key, Time: a.Sum(b => b.TotalTime)))
            .Select(a => new CategoriesDonutChartValue(
                categories.FirstOrDefault(c => c.CategoryId == a.CategoryId)?.Name ?? translation.Translate("categories.unknown"), TagUtil.DefaultColor,
                Math.Round((decimal)(long)a.Time * 100 / (long)total, 1), ServerExportHelper.GetTimespanString(a.Time, timeSpanFormat, decimalSeparator)))
            .ToArray());
    }
}
