using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.AddTagDialog;

/// <summary>
/// The add-tag dialog's suggestions for a user (null: the signed-in user), with the external tag
/// sources' tags on request.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record GetTagsRequest(int? UserId, bool IncludeExternalSources) : IRequest<GetTagsResponse>;
