using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// The ids of one timeline's activities of a day that match the filter text.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record FilterTimelineActivitiesRequest(string TimelineKey, DateOnly Date, string? Filter) : IRequest<FilterTimelineActivitiesResponse>;

public record FilterTimelineActivitiesResponse(string[] ActivityIds);
