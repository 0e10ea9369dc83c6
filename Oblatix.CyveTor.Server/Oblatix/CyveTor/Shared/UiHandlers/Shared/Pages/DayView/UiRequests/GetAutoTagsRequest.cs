using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// The rule sets of the user's (the signed-in user's for null) auto-tag timeline, newest rule first.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record GetAutoTagsRequest(int? UserId) : IRequest<GetAutoTagsResponse>;

/// <summary>
/// Null without an auto-tag timeline or settings.
/// </summary>
public record GetAutoTagsResponse(AutoTagModel[]? AutoTags);
