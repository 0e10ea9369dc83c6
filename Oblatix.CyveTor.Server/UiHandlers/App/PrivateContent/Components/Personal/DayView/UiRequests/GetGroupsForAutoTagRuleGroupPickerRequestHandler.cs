/*
 * Builds the list of groups offered when picking a group for an auto-tag rule on the timeline
 * schema named in the request. The documents schema covers two group types, document and document
 * folder, and every other schema maps to a single type. Activity groups come from the fixed
 * computer-usage key list with translated names. Every other type comes from a top-groups report
 * and carries a total time. If the activity list is built, it is returned instead of any report
 * groups.
 */
using System.Linq;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.ComputerUsage;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.CommonQueries;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroups;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public class GetGroupsForAutoTagRuleGroupPickerRequestHandler(
    AnalyticsService analyticsService,
    TopGroupsReports topGroupsReports,
    TranslationCache translationCache
) : IRequestHandler<GetGroupsForAutoTagRuleGroupPickerRequest, GetGroupsForAutoTagRuleGroupPickerResponse>
{
    public async Task<GetGroupsForAutoTagRuleGroupPickerResponse> Handle(GetGroupsForAutoTagRuleGroupPickerRequest request, CancellationToken cancellationToken)
    {
        var allGroups = new List<GroupReportResult>();
        GroupsPickerGroupModel[]? pickerGroups = null;

        // The documents schema is matched by its literal name; any other schema is mapped through
        // ReportGroupTypeMap with its other two arguments null.
        var groupTypes = request.TimelineSchemaName == "CyveTor/Documents" ? new[] { ReportGroupType.Document, ReportGroupType.DocumentFolder } : new[]
        {
            ReportGroupTypeMap.GetGroupType(request.TimelineSchemaName, null, null),
        };
        foreach (var reportGroupType in groupTypes)
        {
            var reportQuery = await analyticsService.CreateReportQueryAsync(reportGroupType, cancellationToken: cancellationToken).ConfigureAwait(false);

            if (reportGroupType == ReportGroupType.Activity)
            {
                var translation = await translationCache.GetTranslationAsync(cancellationToken: cancellationToken);

                // A key without a translation falls back to its built-in display name, and these
                // groups have no total time, so they are sorted by name alone.
                pickerGroups = ComputerUsageKeys.All
                    .Select(key => new GroupsPickerGroupModel(
                            translation.Mapper.GetValueOrDefault(key) ?? ComputerUsageKeys.GetDisplayName(key),
                            key,
                            (int)reportGroupType,
                            null,
                            ComputerUsageKeys.GetColor(key),
                            null
                        )
                    )
                    .OrderBy(g => g.DisplayName)
                    .ToArray();

                continue;
            }

            // Asks for at most 1000 groups per type over all days of the week; for the documents
            // schema, document and folder results are appended to the same list.
            var reportResult = await topGroupsReports.GetAsync(new GetTopGroupsQuery(null, null, DaysOfWeek.All, null, 1000, null, reportQuery), cancellationToken).ConfigureAwait(false);

            allGroups.AddRange(reportResult.GroupReportResults);
        }

        // Hours are turned into whole seconds, for example 1.5 h × 3600 = 5400 s, and a zero total
        // gives a null time. The list is ordered by that time, largest first, then by name. ??=
        // keeps the activity list when one was built.
        pickerGroups ??= allGroups
            .Select(group => new GroupsPickerGroupModel(
                    group.Name,
                    group.Key,
                    (int)group.ReportGroupType,
                    group.IconHash,
                    group.Color,
                    group.TotalHours is not 0
                        ? TimeSpanSeconds.FromSeconds((long)Math.Round(group.TotalHours * 3600))
                        : null
                )
            )
            .OrderByDescending(x => x.TotalTime)
            .ThenBy(g => g.DisplayName).ToArray();

        return new GetGroupsForAutoTagRuleGroupPickerResponse(pickerGroups);
    }
}
