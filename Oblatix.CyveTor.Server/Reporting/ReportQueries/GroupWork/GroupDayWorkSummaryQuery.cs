using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;

/// <summary>
/// The days of a range of the timelines passing the filter, of the days of week (all for null)
/// and hours of day (all for null), grouped; TeamId limits team groups to one team.
/// </summary>
public sealed record GroupDayWorkSummaryQuery(
    DateOnly From,
    DateOnly To,
    Func<Timeline, bool> TimelineFilter,
    GroupByUnit GroupBy,
    IReadOnlySet<DayOfWeek>? DaysOfWeek,
    TimeOnlyHoursInterval? HoursOfDay,
    int? TeamId);
