using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// Deletes one activity of a timeline the caller may edit.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record DeleteActivityRequest(string TimelineKey, int ActivityId) : IRequest<Unit>;
