/*
 * Finds which activities on one timeline and day match a filter, and returns only their ids as
 * strings. The day's bounds are taken from a snapshot of the global app settings. That snapshot
 * supplies the day-start shift used to build the searcher query.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Searching;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public class FilterTimelineActivitiesRequestHandler : IRequestHandler<FilterTimelineActivitiesRequest, FilterTimelineActivitiesResponse>
{
    private readonly ActivitySearcher _activitySearcher;
    private readonly GlobalAppSettings _globalAppSettings;

    public FilterTimelineActivitiesRequestHandler(ActivitySearcher activitySearcher, GlobalAppSettings globalAppSettings)
    {
        _activitySearcher = activitySearcher;
        _globalAppSettings = globalAppSettings;
    }

    public async Task<FilterTimelineActivitiesResponse> Handle(FilterTimelineActivitiesRequest request, CancellationToken cancellationToken)
    {
        var appSettings = _globalAppSettings.GetSnapshot();
        // The shift from the settings snapshot moves both the start and the end of the requested
        // date, so the search window follows the configured day start rather than calendar
        // midnight.
        var dayStartShift = appSettings.GetDayStartShift();
        var activitySearcherQuery = new ActivitySearcherQuery(
            new[] { request.TimelineKey },
            request.Date.StartDateTime(dayStartShift),
            request.Date.EndDateTime(dayStartShift),
            request.Filter);

        // The query covers a single timeline key, and the request's filter is passed through
        // unchanged to the searcher.
        var reportActivities = _activitySearcher.SearchAsync(activitySearcherQuery, cancellationToken);

        // Only the activity ids reach the response, in the order the searcher yields them, and
        // cancellation is passed to the enumeration.
        var activitiesIDs = await reportActivities.Select(a => a.ActivityId.ToString()).ToArrayAsync(cancellationToken);

        return new FilterTimelineActivitiesResponse(activitiesIDs);
    }
}
