/*
 * Reports how long each user spent on one group. The date range becomes shifted day start and end
 * times, and the activities of the viewable timelines are read. Activities are filtered to the
 * group key, and their clipped durations are summed per timeline owner, most hours first.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroupUsers;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Groups.Single.All;

/// <summary>
/// The hours each person spent in a range on one group (an application, document or tag, or a
/// tag combination) by its key, most first.
/// </summary>
[UiRequest(UiRequestAccess.User)]
public record GetSingleGroupByUserUsageRequest(DateOnly From, DateOnly To, int? TeamId, string[]? UserIds, string GroupKey)
    : IRequest<SingleGroupByUserUsageModel[]>;

public class GetSingleGroupByUserUsageRequestHandler(AnalyticsService analyticsService, IActivityReader activityReader, IUserDatabase userDatabase,
    GlobalAppSettings appSettings) : IRequestHandler<GetSingleGroupByUserUsageRequest, SingleGroupByUserUsageModel[]>
{
    public async Task<SingleGroupByUserUsageModel[]> Handle(GetSingleGroupByUserUsageRequest request, CancellationToken cancellationToken)
    {
        var dayStartShift = appSettings.GetSnapshot().GetDayStartShift();
        // Day boundaries follow the configured day start shift, so From's start and To's end need
        // not fall at midnight.
        var from = request.From.StartDateTime(dayStartShift);
        var to = request.To.EndDateTime(dayStartShift);
        var timelines = await analyticsService.GetTimelinesAsync(null, request.TeamId, request.UserIds, cancellationToken, false).ConfigureAwait(false);
        var names = (await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(a => a.UserId, a => a.DisplayName);
        // An activity matches when either its group or its group list has the key, so a key may
        // match a single tag or a combination.
        var activities = await activityReader.GetAsync(new GetActivitiesQuery.General(timelines.Select(a => a.TimelineKey).ToArray()) { From = from, To = to }, cancellationToken)
            .Where(a => a.Group?.Key == request.GroupKey || a.GroupList?.Key == request.GroupKey)
            .ToArrayAsync(cancellationToken).ConfigureAwait(false);
        // Each activity is clipped to the range before its hours are added, so one crossing a
        // boundary counts only its inside part. For example, 08:30 to 10:00 with from at 09:00
        // counts 1 hour. Owners are named from the user database, with an empty name when unknown.
        return activities.GroupBy(a => a.Timeline.OwnerId)
            .Select(a => new TopGroupUserViewModel(a.Key.ToString(), names.GetValueOrDefault(a.Key, ""),
                a.Sum(c => ((c.EndTime < to ? c.EndTime : to).DateTime - (c.StartTime > from ? c.StartTime : from).DateTime).TotalHours)))
            .OrderByDescending(a => a.TotalHours)
            .Select(SingleGroupByUserUsageModel.FromTopGroupUserViewModel)
            .ToArray();
    }
}
