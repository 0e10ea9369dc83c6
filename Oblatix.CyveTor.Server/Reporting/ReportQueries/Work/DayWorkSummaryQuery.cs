using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

/// <summary>
/// The days from one date to another (both included) of the timelines passing the filter (all
/// for null), counting only the hours of day given (all for null), grouped.
/// </summary>
public sealed record DayWorkSummaryQuery<TGroup>(DateOnly From, DateOnly To, TimeOnlyHoursInterval? HoursOfDay, WorkTimelineGrouping<TGroup> Grouping)
{
    public Func<Timeline, bool>? Filter { get; init; }
}

public static class DayWorkSummaryQuery
{
    public static DayWorkSummaryQuery<UserEnvironment> GroupByUserEnvironment(DateOnly from, DateOnly to, TimeOnlyHoursInterval? hoursOfDay)
        => new(from, to, hoursOfDay, new(a => new UserEnvironment(a.OwnerId, a.EnvironmentId), a => a.UserId));

    public static DayWorkSummaryQuery<int> GroupByUser(DateOnly from, DateOnly to, TimeOnlyHoursInterval? hoursOfDay)
        => new(from, to, hoursOfDay, new(a => a.OwnerId, a => a));
}
