/*
 * Refreshes stored user details from Active Directory for one user or for all users, and is
 * reachable only from the primary web site. After an EditTeams check, the handler loads the users,
 * keeps those whose UserType is "Windows" ignoring case, and hands them to the user service in a
 * single call.
 */
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Users;

[UiRequest(UiRequestAccess.PrimaryWebSite)]
public record RefreshUserDetailsFromActiveDirectoryRequest(int? UserId) : IRequest<Unit>;

public class RefreshUserDetailsFromActiveDirectoryRequestHandler(IAuthorizationTokenAccessor authorizationTokenAccessor, IUserDatabase userDatabase, IUserService userService)
    : IRequestHandler<RefreshUserDetailsFromActiveDirectoryRequest, Unit>
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor = authorizationTokenAccessor;
    private readonly IUserDatabase _userDatabase = userDatabase;
    private readonly IUserService _userService = userService;

    public async Task<Unit> Handle(RefreshUserDetailsFromActiveDirectoryRequest request, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditTeams);

        // A null UserId selects every user, and any other value looks up just that ID.
        var users = request.UserId == null
            ? await _userDatabase.GetAllUsersAsync(cancellationToken)
            : await _userDatabase.GetUsersAsync(CancellationToken.None, request.UserId.Value);

        // Non-Windows users are dropped, so asking for a single non-Windows user passes an empty
        // sequence to the service.
        var windowsUsers = users
            .Where(a => a.UserType.EqualsIgnoringCase("Windows"));

        await _userService.UpdateUserDetailsFromActiveDirectoryAsync(windowsUsers, CancellationToken.None);
        return Unit.Value;
    }
}
