using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroups;

/// <summary>
/// The groups of the query's type with the most time in the range (no limit for null) on the days
/// of the week, whose name or key contains the filter, most first, the first Skip left out.
/// </summary>
public sealed record GetTopGroupsQuery(DateTimeSeconds? From, DateTimeSeconds? To, IReadOnlySet<DayOfWeek> DaysOfWeek, string? Filter, int Top, int? Skip, ReportQuery ReportQuery);

public sealed record GetTopGroupsResult(CommonQueries.GroupReportResult[] GroupReportResults);
