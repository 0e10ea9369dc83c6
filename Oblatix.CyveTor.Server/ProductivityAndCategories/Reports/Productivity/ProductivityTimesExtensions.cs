/*
 * Sums productive and unproductive times separately and combines the two totals with a
 * caller-supplied function.
 */
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Reports.Productivity;

public static class ProductivityTimesExtensions
{
    /// <summary>
    /// The selector's result from the productive and the unproductive time.
    /// </summary>
    public static TimeSpanSeconds SumProductivityTimes(this IEnumerable<UserHourGroupTime<ProductivityType>> times,
        Func<TimeSpanSeconds, TimeSpanSeconds, TimeSpanSeconds> selector)
        => selector(times.Where(a => a.Group == ProductivityType.Productive).Sum(a => a.TotalTime),
            times.Where(a => a.Group == ProductivityType.Unproductive).Sum(a => a.TotalTime));
}
