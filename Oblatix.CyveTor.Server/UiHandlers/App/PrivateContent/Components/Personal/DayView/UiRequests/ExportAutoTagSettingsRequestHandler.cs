/*
 * Turns the auto-tag settings sent from the day view into a serialized export string. The work
 * runs synchronously, and the result is wrapped in a completed task.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.AutoTags.Dto.Export;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public class ExportAutoTagSettingsRequestHandler : IRequestHandler<ExportAutoTagSettingsRequest, ExportAutoTagSettingsResponse>
{
    public Task<ExportAutoTagSettingsResponse> Handle(ExportAutoTagSettingsRequest request, CancellationToken cancellationToken)
    {
        // The request's settings are first rebuilt into auto-tag settings, then mapped to the
        // export DTO, and only that DTO is serialized into the response.
        var serializedAutoTagSettings = request.AutoTagSettings.CreateAutoTagSettings().CreateExportSettingsDto().Serialize();
        return Task.FromResult(new ExportAutoTagSettingsResponse(serializedAutoTagSettings));
    }
}
