using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Overtime;

/// <summary>
/// The day summaries overtime is counted from, up to ToDate.
/// </summary>
public sealed record OvertimeResult(
    RangeService RangeService,
    DateOnly ToDate,
    bool IsTodayFirstInRange,
    Dictionary<DayWorkSummaryGroup, Dictionary<DateOnly, GroupDayWorkSummary[]>> GroupedDayWorkSummaries);
