using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.ActiveUsers;

/// <summary>
/// The users (all for null) active from one date to another, counting the timelines passing the
/// filter (all for null).
/// </summary>
public sealed record ActiveUserQuery(DateOnly From, DateOnly To, IReadOnlySet<int>? UserIds)
{
    public Func<Timeline, bool>? TimelineFilter { get; init; }
}
