/*
 * Turns the auto tags sent by the UI into AutoTagSettings, sorted by their Order value before each
 * is converted.
 */
using Oblatix.CyveTor.Shared.AutoTags;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

public record AutoTagSettingsModel(GetAutoTagSettingsAutoTagModel[] AutoTags)
{
    public AutoTagSettings CreateAutoTagSettings() => new(AutoTags.OrderBy(a => a.Order).Select(a => a.CreateAutoTag()).ToArray());
}
