/*
 * Resolves which user's auto-tag settings to show, loads that user's auto-tag timeline under the
 * edit-content operation, and returns the settings together with a translation for display. When
 * there is no timeline or it has no settings, the response carries null and the translation is not
 * fetched.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Personal.DayView;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public class GetAutoTagSettingsRequestHandler(
    TranslationCache translationCache,
    ServerAutoTagTimelineService serverAutoTagTimelineService,
    TagEditingUserHelper tagEditingUserHelper
) : IRequestHandler<GetAutoTagSettingsRequest, GetAutoTagSettingsResponse>
{
    public async Task<GetAutoTagSettingsResponse> Handle(
        GetAutoTagSettingsRequest request,
        CancellationToken cancellationToken
    )
    {
        // The requested user id goes through the tag-editing helper first, so the timeline is
        // loaded for the user the helper returns and not for the raw request value.
        var user = await tagEditingUserHelper.GetUserForTagEditingAsync(
            request.UserId,
            cancellationToken
        ).ConfigureAwait(false);

        var timeline = await serverAutoTagTimelineService.GetAutoTagTimelineAsync(
            user.UserId,
            Security.Operation.EditContent,
            cancellationToken
        ).ConfigureAwait(false);

        var autoTagSettings = timeline?.GetAutoTagSettings();

        if (autoTagSettings == null)
            return new GetAutoTagSettingsResponse(
                null
            );

        var translation = await translationCache.GetTranslationAsync(
            cancellationToken: cancellationToken
        );

        return GetAutoTagSettingsResponse.Create(autoTagSettings, translation);
    }
}
