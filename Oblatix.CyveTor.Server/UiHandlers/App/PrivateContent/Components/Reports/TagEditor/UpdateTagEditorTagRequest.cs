/*
 * Applies a tag editor edit. Without a team, it finds the user's server tag timeline, looks up the
 * numeric id of the tag or combination by its common id, and runs the edit before returning. With
 * a team, it hands the request to the long update runner, which calls back with each user and id.
 * Both paths end in UpdateAsync, which maps update type and operation to a tag editor service
 * call.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;
using Oblatix.CyveTor.Server.Reporting.Client;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TagEditor;

/// <summary>
/// Deletes, renames (Value: the new name) or recolours (Value: the colour) the tag or tag combination
/// of the common id. Without a team, the user's (null or 0: the signed-in user), at once; with a
/// team (0 and no user: everyone), each member's, in the background under a notification.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record UpdateTagEditorTagRequest(TagEditorUpdateType UpdateType, TagEditorOperation Operation, int? UserId, int? TeamId, string CommonId,
    string? Value) : IRequest<Unit>, ITagEditorUpdateRequest;

public class UpdateTagEditorTagRequestHandler(TagEditorService tagEditorService, TagEditorLongUpdateTaskRunner longUpdateTaskRunner, IUserAccessor userAccessor,
    ServerTagTimelineService serverTagTimelineService, IActivityReportDatabase database) : IRequestHandler<UpdateTagEditorTagRequest, Unit>
{
    public async Task<Unit> Handle(UpdateTagEditorTagRequest request, CancellationToken cancellationToken)
    {
        if (request.TeamId == null)
        {
            var userId = request.UserId is null or 0 ? userAccessor.User.UserId : request.UserId.Value;
            // The ! assumes the user has a server tag timeline. Its publish key scopes the id
            // lookup.
            var publishKey = (await serverTagTimelineService.GetServerTagTimelineAsync(userId, cancellationToken).ConfigureAwait(false))!.PublishKey;
            var id = request.UpdateType == TagEditorUpdateType.Group
                ? await database.EntityReportDatabase.GetGroupIdAsync(publishKey, request.CommonId, cancellationToken).ConfigureAwait(false)
                : await database.EntityReportDatabase.GetGroupListIdAsync(publishKey, request.CommonId, cancellationToken).ConfigureAwait(false);
            // An unknown common id raises NotFoundException, and nothing is edited.
            await UpdateAsync(request, userId, id ?? throw new NotFoundException($"Tag {request.CommonId} not found."), cancellationToken).ConfigureAwait(false);
            return Unit.Value;
        }

        // Returns before the edit finishes. The second key has the common id appended.
        longUpdateTaskRunner.StartAndForget(request.UpdateType, request, "tagEditor.update", "tagEditor.update." + request.CommonId,
            "tagEditor.update.inProgress", "tagEditor.update.error", (userId, id, ct) => UpdateAsync(request, userId, id, ct));
        return Unit.Value;
    }

    /// <summary>
    /// Group goes to the tag methods, and every other update type goes to the combination methods.
    /// Any operation other than Delete or Rename changes the colour. Rename and colour changes read
    /// Value, which must be set.
    /// </summary>
    private Task UpdateAsync(UpdateTagEditorTagRequest request, int userId, int id, CancellationToken cancellationToken)
        => (request.UpdateType, request.Operation) switch
        {
            (TagEditorUpdateType.Group, TagEditorOperation.Delete) => tagEditorService.DeleteTag(id, userId, cancellationToken),
            (TagEditorUpdateType.Group, TagEditorOperation.Rename) => tagEditorService.RenameTag(id, request.Value!, userId, cancellationToken),
            (TagEditorUpdateType.Group, _) => tagEditorService.ChangeTagColorAsync(id, request.Value!, userId, cancellationToken),
            (_, TagEditorOperation.Delete) => tagEditorService.DeleteTagCombination(id, userId, cancellationToken),
            (_, TagEditorOperation.Rename) => tagEditorService.RenameTagCombination(id, request.Value!, userId, cancellationToken),
            _ => tagEditorService.ChangeTagCombinationColorAsync(id, request.Value!, userId, cancellationToken),
        };
}
