using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// One rule set of the user's auto-tag timeline, with the names of the others.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record GetAutoTagRequest(int? UserId, string AutoTagId) : IRequest<GetAutoTagResponse>;

public record GetAutoTagResponse(GetAutoTagSettingsAutoTagModel? AutoTag, string[] OtherAutoTagNames);
