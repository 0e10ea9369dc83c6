using Oblatix.CyveTor.Shared.AutoTags;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// The settings of the user's auto-tag timeline.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record GetAutoTagSettingsRequest(int? UserId) : IRequest<GetAutoTagSettingsResponse>;

/// <summary>
/// Null without an auto-tag timeline or settings.
/// </summary>
public record GetAutoTagSettingsResponse(AutoTagSettingsModel? AutoTagSettings)
{
    public static GetAutoTagSettingsResponse Create(AutoTagSettings settings, ITranslation translation)
        => new(new AutoTagSettingsModel(settings.AutoTags.Select((a, i) => GetAutoTagSettingsAutoTagModel.Create(a, i, translation)).ToArray()));
}
