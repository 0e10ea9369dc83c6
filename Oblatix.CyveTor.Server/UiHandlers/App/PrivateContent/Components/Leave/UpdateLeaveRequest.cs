using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;

/// <summary>
/// Changes a leave's days, type and day fraction, as read at Timestamp. Refused with 400 when
/// the user already has another leave on any of the days.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record UpdateLeaveRequest(int LeaveId, DateOnly From, DateOnly To, int LeaveTypeId, DayFractionType DayFractionType, RandomSequence? Timestamp)
    : IRequest<LeaveOfAbsence.Leave>;

public class UpdateLeaveRequestHandler(LeaveService leaveService) : IRequestHandler<UpdateLeaveRequest, LeaveOfAbsence.Leave>
{
    public async Task<LeaveOfAbsence.Leave> Handle(UpdateLeaveRequest request, CancellationToken cancellationToken)
        => await leaveService.UpdateAsync(request.LeaveId, request.From, request.To, request.LeaveTypeId, request.DayFractionType,
                   request.Timestamp, cancellationToken).ConfigureAwait(false)
           ?? throw new OperationValidationException("A leave already exists for these days.");
}
