using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;

/// <summary>
/// Requests (or, for those who may, enters) a user's leave; an approver is named when approval
/// is required. Refused with 400 when the user already has leave on any of the days.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record CreateLeaveRequest(int UserId, DateOnly From, DateOnly To, int LeaveTypeId, DayFractionType DayFractionType, int? ApproverId)
    : IRequest<LeaveOfAbsence.Leave>;

public class CreateLeaveRequestHandler(LeaveService leaveService) : IRequestHandler<CreateLeaveRequest, LeaveOfAbsence.Leave>
{
    public async Task<LeaveOfAbsence.Leave> Handle(CreateLeaveRequest request, CancellationToken cancellationToken)
        => await leaveService.CreateAsync(request.UserId, request.From, request.To, request.LeaveTypeId, request.DayFractionType,
                   request.ApproverId, cancellationToken).ConfigureAwait(false)
           ?? throw new OperationValidationException("A leave already exists for these days.");
}
