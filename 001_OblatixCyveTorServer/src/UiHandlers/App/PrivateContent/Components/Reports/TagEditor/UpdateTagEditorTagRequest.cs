using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;
using Oblatix.CyveTor.Server.Reporting.Client;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TagEditor;

/// <summary>
/// Deletes, renames (Value: the new name) or recolours (Value: the colour) a tag or tag combination.
/// Without a team, the one of Id of the user (null: the signed-in user), at once; with a team (0:
/// everyone), the one of CommonId of each member, in the background under a notification.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record UpdateTagEditorTagRequest(TagEditorUpdateType UpdateType, TagEditorOperation Operation, int? UserId, int? TeamId, int Id, string CommonId,
    string? Value) : IRequest<Unit>, ITagEditorUpdateRequest;

public class UpdateTagEditorTagRequestHandler(TagEditorService tagEditorService, TagEditorLongUpdateTaskRunner longUpdateTaskRunner, IUserAccessor userAccessor)
    : IRequestHandler<UpdateTagEditorTagRequest, Unit>
{
    public async Task<Unit> Handle(UpdateTagEditorTagRequest request, CancellationToken cancellationToken)
    {
        if (request.TeamId == null)
        {
            await UpdateAsync(request, request.UserId ?? userAccessor.User.UserId, request.Id, cancellationToken).ConfigureAwait(false);
            return Unit.Value;
        }

        longUpdateTaskRunner.StartAndForget(request.UpdateType, request, "tagEditor.update", "tagEditor.update." + request.CommonId,
            "tagEditor.update.inProgress", "tagEditor.update.error", (userId, id, ct) => UpdateAsync(request, userId, id, ct));
        return Unit.Value;
    }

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
