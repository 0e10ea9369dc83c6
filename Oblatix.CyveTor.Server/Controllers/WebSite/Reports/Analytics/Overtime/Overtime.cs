/*
 * Builds the overtime summary, with one item per group in the dictionary's order.
 */
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Overtime;

/// <summary>
/// The overtime summary: each group's totals.
/// </summary>
public sealed record Overtime(OvertimeItem[] Items)
{
    public static Overtime CreateFromResult(RangeService rangeService, DateOnly today,
        Dictionary<DayWorkSummaryGroup, Dictionary<DateOnly, GroupDayWorkSummary[]>> groupedDayWorkSummaries, bool isTodayFirstInRange)
        => new(groupedDayWorkSummaries.Select(a =>
        {
            // All of a group's dates are flattened and summed field by field; for example, days
            // with overtime 2 and -1 give 1.
            var days = a.Value.Values.SelectMany(c => c).ToArray();
            return new OvertimeItem(a.Key.GroupId, a.Key.Name, days.Sum(c => c.WorkTime), days.Sum(c => c.ExpectedWorkTime), days.Sum(c => c.Overtime));
        }).ToArray());
}
