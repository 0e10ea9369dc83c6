/*
 * Searches activity texts over a day range. The handler gets the timelines for the team or users
 * from the analytics service and turns the days into times using the day start shift. It then runs
 * ActivitySearcher over those timeline keys and returns the matches ordered by start time, each
 * built with a translation.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Searching;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Search.UiRequests;

/// <summary>
/// The activities from one day to another whose texts hold the filter, of the timelines of a team's
/// members or of users (all without them) that the caller may view.
/// </summary>
[UiRequest(UiRequestAccess.User)]
public record SearchRequest(DateOnly From, DateOnly To, string? Filter, int? TeamId = null, string[]? UserIds = null) : IRequest<SearchResponse>;

public record SearchResponse(SearchResponseItem[] Items);

public class SearchRequestHandler(AnalyticsService analyticsService, ActivitySearcher activitySearcher, GlobalAppSettings appSettings, TranslationCache translationCache)
    : IRequestHandler<SearchRequest, SearchResponse>
{
    public async Task<SearchResponse> Handle(SearchRequest request, CancellationToken cancellationToken)
    {
        // The shift applies to From's start and To's end, so each day runs from its shifted start
        // and the whole of To's day is included.
        var dayStartShift = appSettings.GetSnapshot().GetDayStartShift();
        var timelines = await analyticsService.GetTimelinesAsync(null, request.TeamId, request.UserIds, cancellationToken, false).ConfigureAwait(false);
        var translation = await translationCache.GetTranslationAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
        // OrderBy on the async sequence collects every match before the first one is returned, so
        // the full result is held in memory. Each match is cast to the base item type for the
        // response array.
        var items = await activitySearcher.SearchAsync(new ActivitySearcherQuery(timelines.Select(a => a.TimelineKey).ToArray(),
                request.From.StartDateTime(dayStartShift), request.To.EndDateTime(dayStartShift), request.Filter), cancellationToken)
            .OrderBy(a => a.StartTime).Select(a => (SearchResponseItem)SearchResponseActivityItem.Create(a, translation)).ToArrayAsync(cancellationToken).ConfigureAwait(false);
        return new SearchResponse(items);
    }
}
