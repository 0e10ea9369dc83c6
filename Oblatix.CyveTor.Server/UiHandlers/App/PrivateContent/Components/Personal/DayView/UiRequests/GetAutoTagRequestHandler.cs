/*
 * Resolves the user whose tags are being edited, loads that user's auto-tag timeline for the
 * EditContent operation and picks out the one rule set whose id matches the request. A missing
 * timeline or missing settings throws InvalidOperationException. An unknown id is not an error: it
 * returns a null model with an empty name list. Otherwise the set comes back as a model built from
 * the set, its position in the settings array and the cached translation, together with the names
 * of the other sets.
 */
using System.Threading.Tasks;
using System;
using System.Linq;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Personal.DayView;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AutoTags;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;
using Oblatix.CyveTor.Shared.Users;
using System.Threading;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public class GetAutoTagRequestHandler : IRequestHandler<GetAutoTagRequest, GetAutoTagResponse>
{
    private readonly TranslationCache _translationCache;
    private readonly ServerAutoTagTimelineService _serverAutoTagTimelineService;
    private readonly TagEditingUserHelper _tagEditingUserHelper;

    public GetAutoTagRequestHandler(
        TranslationCache translationCache,
        ServerAutoTagTimelineService serverAutoTagTimelineService,
        TagEditingUserHelper tagEditingUserHelper)
    {
        _translationCache = translationCache;
        _serverAutoTagTimelineService = serverAutoTagTimelineService;
        _tagEditingUserHelper = tagEditingUserHelper;
    }

    public async Task<GetAutoTagResponse> Handle(GetAutoTagRequest request, CancellationToken cancellationToken)
    {
        var user = await _tagEditingUserHelper.GetUserForTagEditingAsync(
            request.UserId,
            cancellationToken).ConfigureAwait(false);

        // The timeline is fetched under the EditContent operation, so the data returned is the
        // edit view of the user's rules.
        var timeline = await _serverAutoTagTimelineService.GetAutoTagTimelineAsync(user.UserId, Security.Operation.EditContent, cancellationToken).ConfigureAwait(false);

        timeline = timeline ?? throw new InvalidOperationException("AutoTag timeline not found for user " + user.Username);
        
        var autoTagSettings = timeline.GetAutoTagSettings()
                               ?? throw new InvalidOperationException("AutoTag settings not found for timeline " + timeline.TimelineKey);

        // SingleOrDefault throws if two sets share the requested id, so ids are expected to be
        // unique within the settings.
        var autoTag = autoTagSettings.AutoTags.SingleOrDefault(a => a.Id == request.AutoTagId);

        if (autoTag == null)
        {
            // Not found - return empty response
            return new GetAutoTagResponse(null, []);
        }

        // Find the index of the auto-tag in the settings array
        var index = Array.IndexOf(autoTagSettings.AutoTags, autoTag);

        // Load translation and get other auto-tag names
        Translation translation = await _translationCache.GetTranslationAsync(false, cancellationToken);
        // Sets are excluded by id, not by name, so a name held by another set can still appear
        // here even if it equals the selected set's name. Distinct collapses names that several
        // other sets share.
        var otherAutoTagNames = autoTagSettings.AutoTags
            .Where(a => a.Id != request.AutoTagId)
            .Select(a => a.Name)
            .Distinct()
            .ToArray();

        return new GetAutoTagResponse(
            GetAutoTagSettingsAutoTagModel.Create(autoTag, index, translation),
            otherAutoTagNames);
    }
}
