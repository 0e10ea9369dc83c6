using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TagEditor;

/// <summary>
/// The tags and tag combinations of a user (null: the signed-in user) with their uses and hours;
/// null while the user has no tags or the report lags behind.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record GetTagEditorTagsRequest(int? UserId) : IRequest<TagEditorData?>;

public class GetTagEditorTagsRequestHandler(TagEditorService tagEditorService, IUserAccessor userAccessor) : IRequestHandler<GetTagEditorTagsRequest, TagEditorData?>
{
    public Task<TagEditorData?> Handle(GetTagEditorTagsRequest request, CancellationToken cancellationToken)
        => tagEditorService.GetTagEditorTags(request.UserId ?? userAccessor.User.UserId, cancellationToken);
}
