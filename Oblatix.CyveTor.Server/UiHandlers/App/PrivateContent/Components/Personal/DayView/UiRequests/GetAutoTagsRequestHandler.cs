/*
 * Returns a user's auto tags for the day view, resolving the user and loading the timeline the
 * same way the settings handler does, then turning each tag into an AutoTagModel.
 */
using System.Linq;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Personal.DayView;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public class GetAutoTagsRequestHandler(
    ServerAutoTagTimelineService serverAutoTagTimelineService,
    TagEditingUserHelper tagEditingUserHelper
) : IRequestHandler<GetAutoTagsRequest, GetAutoTagsResponse>
{
    public async Task<GetAutoTagsResponse> Handle(
        GetAutoTagsRequest request,
        CancellationToken cancellationToken
    )
    {
        var user = await tagEditingUserHelper.GetUserForTagEditingAsync(
            request.UserId,
            cancellationToken
        ).ConfigureAwait(false);

        var timeline = await serverAutoTagTimelineService.GetAutoTagTimelineAsync(
            user.UserId,
            Operation.EditContent,
            cancellationToken
        ).ConfigureAwait(false);

        var autoTagSettings = timeline?.GetAutoTagSettings();

        // Tags are ordered by their newest rule's CreatedUtc, latest first; a tag with no rules
        // gets the default value from FirstOrDefault and so sorts after any tag with rules. If the
        // timeline or its settings is null, the response gets a null array rather than an empty
        // one.
        return new GetAutoTagsResponse(
            autoTagSettings
                ?
                .AutoTags
                .OrderByDescending(a =>
                    a.Rules.OrderByDescending(r => r.CreatedUtc).Select(r => r.CreatedUtc).FirstOrDefault()
                )
                .Select(AutoTagModel.CreateFromAutoTag)
                .ToArray()
        );
    }
}
