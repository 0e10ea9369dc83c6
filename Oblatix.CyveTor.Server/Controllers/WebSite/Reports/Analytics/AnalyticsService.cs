using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;

/// <summary>
/// What the report pages read.
/// </summary>
public class AnalyticsService(ITimelineService timelineService, TimelineFilterFactory timelineFilterFactory)
{
    /// <summary>
    /// The timelines of a team's members or of users (no limit for null), of the schemas (all for
    /// null), which the current user may view, or edit the content of when editing.
    /// </summary>
    public async Task<Timeline[]> GetTimelinesAsync(string[]? timelineSchemas, int? teamId, string[]? userIds, CancellationToken cancellationToken, bool editing)
    {
        var filter = await timelineFilterFactory.CreateAsync(editing ? Operation.EditContent : Operation.ViewTimelines,
            TimelineFilterUiFactory.CreateTimelineFilters(teamId, userIds), cancellationToken).ConfigureAwait(false);
        return (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => filter(a) && (timelineSchemas == null || timelineSchemas.Contains(a.Schema?.Type.Name))).ToArray();
    }

    /// <summary>
    /// A report of the groups of the type over the timelines of the type's schemas that the current
    /// user may view.
    /// </summary>
    public async Task<ReportQuery> CreateReportQueryAsync(ReportGroupType groupType, CancellationToken cancellationToken = default)
    {
        var schemaGroupType = groupType == ReportGroupType.DocumentFolder ? ReportGroupType.Document : groupType;
        var timelines = await GetTimelinesAsync(null, null, null, cancellationToken, false).ConfigureAwait(false);
        return new ReportQuery(timelines.Where(a => ReportGroupTypeMap.GetGroupType(a.Schema?.Type.Name, null, null) == schemaGroupType).Select(a => a.TimelineKey).ToArray(), groupType);
    }

    /// <summary>
    /// Days of week by name or number, comma-separated ("1,2,3" or "Monday,Tuesday"); null (every
    /// day) for an empty text.
    /// </summary>
    public static DayOfWeek[]? ParseDaysOfWeek(string? daysOfWeek) => string.IsNullOrWhiteSpace(daysOfWeek) ? null
        : daysOfWeek.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(a => Enum.Parse<DayOfWeek>(a, true)).ToArray();

    /// <summary>
    /// Hours of day as "from-to" in whole hours ("8-17"); null (the whole day) for an empty text.
    /// </summary>
    public static TimeOnlyHoursInterval? ParseHoursOfDays(string? hoursOfDay)
    {
        if (string.IsNullOrWhiteSpace(hoursOfDay))
            return null;
        var hours = hoursOfDay.Split('-').Select(int.Parse).ToArray();
        return new TimeOnlyHoursInterval(hours[0], hours[1]);
    }
}
