using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// The signed-in user's client settings that the day view needs.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record GetUserClientSettingsRequest : IRequest<GetUserClientSettingsResponse>;

public record GetUserClientSettingsResponse(UserClientSettingsModel Settings);

public record UserClientSettingsModel(bool AllowDeleteTrackedDataAndScreenshots);
