/*
 * Maps the requested leave operation to one LeaveService call on the leave id. Every call except
 * Delete receives the request's timestamp. Operations that are not listed are rejected.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;

/// <summary>
/// One of a leave's allowed operations other than Create and Update: RequestDelete (to ApproverId),
/// CancelDelete, Approve, Deny, DenyDelete, ApproveDelete (with the approver's notes) or Delete.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record ExecuteLeaveOperationRequest(int LeaveId, LeaveOperation Operation, int? ApproverId, string? ApproverNotes, RandomSequence? Timestamp)
    : IRequest<Unit>;

public class ExecuteLeaveOperationRequestHandler(LeaveService leaveService) : IRequestHandler<ExecuteLeaveOperationRequest, Unit>
{
    public async Task<Unit> Handle(ExecuteLeaveOperationRequest request, CancellationToken cancellationToken)
    {
        var (id, timestamp) = (request.LeaveId, request.Timestamp);
        // The throw expression runs while the RequestDelete arguments are built, so a missing
        // approver fails before the service is called. ApproverId is used only by RequestDelete,
        // and the approver's notes reach only Deny and DenyDelete.
        await (request.Operation switch
        {
            LeaveOperation.RequestDelete => leaveService.RequestDelete(id,
                request.ApproverId ?? throw new ArgumentValidationException("An approver is required."), timestamp, cancellationToken),
            LeaveOperation.CancelDelete => leaveService.CancelDeleteRequest(id, timestamp, cancellationToken),
            LeaveOperation.Approve => leaveService.ApproveAsync(id, timestamp, cancellationToken),
            LeaveOperation.Deny => leaveService.DenyAsync(id, request.ApproverNotes, timestamp, cancellationToken),
            LeaveOperation.DenyDelete => leaveService.DenyDeleteAsync(id, request.ApproverNotes, timestamp, cancellationToken),
            LeaveOperation.ApproveDelete => leaveService.ApproveDeleteAsync(id, timestamp, cancellationToken),
            LeaveOperation.Delete => leaveService.DeleteAsync(id, cancellationToken),
            _ => throw new ArgumentValidationException($"Operation {request.Operation} has its own request.")
        }).ConfigureAwait(false);
        return Unit.Value;
    }
}
