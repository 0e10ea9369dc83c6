using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// The posted auto-tag settings in their export form.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record ExportAutoTagSettingsRequest(AutoTagSettingsModel AutoTagSettings) : IRequest<ExportAutoTagSettingsResponse>;

public record ExportAutoTagSettingsResponse(string SerializedAutoTagSettings);
