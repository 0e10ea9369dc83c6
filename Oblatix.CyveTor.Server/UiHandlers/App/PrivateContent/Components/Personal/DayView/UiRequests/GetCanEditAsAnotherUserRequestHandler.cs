/*
 * Answers true exactly when the tag-editing helper returns at least one user whose tags the caller
 * may edit, and false otherwise.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Personal.DayView;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public class GetCanEditAsAnotherUserRequestHandler(TagEditingUserHelper tagEditingUserHelper)
    : IRequestHandler<GetCanEditAsAnotherUserRequest, GetCanEditAsAnotherUserResponse>
{
    public async Task<GetCanEditAsAnotherUserResponse> Handle(
        GetCanEditAsAnotherUserRequest request,
        CancellationToken cancellationToken
    )
    {
        var usersForTagEditing = await tagEditingUserHelper.GetUsersForTagEditingAsync(cancellationToken);

        // Only whether the list is empty matters here; the users themselves are not passed back.
        if (usersForTagEditing.Any())
        {
            return new GetCanEditAsAnotherUserResponse(true);
        }

        return new GetCanEditAsAnotherUserResponse(false);
    }
}
