using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// The rule sets as a find/replace of the selected sets' names would leave them.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record GetAutoTagsAfterReplaceRequest(ReplaceAutoTagModel[] ExistingAutoTags, string[] SelectedAutoTagIds, string? Find, string? Replace)
    : IRequest<GetAutoTagsAfterReplaceResponse>;

public record GetAutoTagsAfterReplaceResponse(ReplaceAutoTagModel[] AutoTags);
