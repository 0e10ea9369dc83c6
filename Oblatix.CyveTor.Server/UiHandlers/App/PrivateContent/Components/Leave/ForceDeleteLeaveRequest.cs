/*
 * Passes the leave id straight to LeaveService.ForceDeleteAsync and returns Unit. Unlike
 * ExecuteLeaveOperationRequest, it sends no timestamp, and any checks are left to the service.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;

/// <summary>
/// Deletes a leave whatever its approval state; for content editors.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record ForceDeleteLeaveRequest(int LeaveId) : IRequest<Unit>;

public class ForceDeleteLeaveRequestHandler(LeaveService leaveService) : IRequestHandler<ForceDeleteLeaveRequest, Unit>
{
    public async Task<Unit> Handle(ForceDeleteLeaveRequest request, CancellationToken cancellationToken)
    {
        await leaveService.ForceDeleteAsync(request.LeaveId, cancellationToken).ConfigureAwait(false);
        return Unit.Value;
    }
}
