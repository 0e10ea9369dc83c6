using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// Whether the signed-in user may edit the tags of some other user.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record GetCanEditAsAnotherUserRequest : IRequest<GetCanEditAsAnotherUserResponse>;

public record GetCanEditAsAnotherUserResponse(bool CanEditAsAnotherUser);
