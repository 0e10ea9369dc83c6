/*
 * Returns a user's leaves for a year as LeaveModel rows. The handler resolves the target user and
 * checks EditLeave only when that user is someone else. It reads the year's leaves with their
 * users, not limited to approved ones, and maps each through LeaveModel.Create.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;

/// <summary>
/// A user's leaves that overlap the year (0: this year), each with what the current user may do
/// with it; another user's (UserId) only for those who may edit that user's leave.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record GetLeavesRequest(int Year, int? UserId) : IRequest<LeaveModel[]>;

/// <summary>
/// Copies each field of LeaveWithUser as it is, turning only the user into a LeaveUserModel.
/// </summary>
public record LeaveModel(LeaveOfAbsence.Leave Leave, LeaveUserModel User, int? Approver, string? ApprovedBy, decimal ActualDays, LeaveOperation[] AllowedOperations)
{
    public static LeaveModel Create(LeaveWithUser leave)
        => new(leave.Leave, LeaveUserModel.Create(leave.User), leave.Approver, leave.ApprovedBy, leave.ActualDays, leave.AllowedOperations);
}

public class GetLeavesRequestHandler(LeaveService leaveService, IUserAccessor userAccessor, IAuthorizationTokenAccessor authorizationTokenAccessor,
    AuthorizationReader authorizationReader) : IRequestHandler<GetLeavesRequest, LeaveModel[]>
{
    public async Task<LeaveModel[]> Handle(GetLeavesRequest request, CancellationToken cancellationToken)
    {
        var userId = request.UserId ?? userAccessor.User.UserId;
        // Passing one's own id skips the check, just as leaving it null does.
        if (userId != userAccessor.User.UserId)
            await authorizationReader.AssertAuthorizedAsync(authorizationTokenAccessor.Token, userId, Operation.EditLeave, cancellationToken).ConfigureAwait(false);
        // Year 0 uses the server's UTC year, not the client's date, so the two can differ near the
        // turn of the year.
        var year = request.Year == 0 ? DateTime.UtcNow.Year : request.Year;
        var leaves = await leaveService.GetWithUserAsync(year, userId, approvedOnly: false, cancellationToken).ConfigureAwait(false);
        return leaves.Select(LeaveModel.Create).ToArray();
    }
}
