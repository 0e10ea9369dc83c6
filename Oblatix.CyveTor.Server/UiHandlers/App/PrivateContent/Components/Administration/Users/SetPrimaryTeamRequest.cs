/*
 * Sets or clears a user's primary team. After the EditTeams check, the handler returns quietly
 * without changes in four cases: the user is missing, the team already matches, the current editor
 * may not perform SetPrimaryTeam on that user, or the chosen team cannot be that user's primary
 * team. Only when every check passes does the user service apply the change. A null TeamId skips
 * the team lookup and clears the primary team.
 */
using Oblatix.CyveTor.Server.PrimaryTeams;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Users;

[UiRequest(UiRequestAccess.PrimaryAndAdditionalWebSite)]
public record SetPrimaryTeamRequest(int UserId, int? TeamId) : IRequest<Unit>;

public class SetPrimaryTeamRequestHandler(
    IAuthorizationTokenAccessor authorizationTokenAccessor,
    IUserAccessor userAccessor,
    IUserService userService,
    IUserDatabase userDatabase,
    TeamDatabase teamDatabase) : IRequestHandler<SetPrimaryTeamRequest, Unit>
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor = authorizationTokenAccessor;
    private readonly IUserAccessor _userAccessor = userAccessor;
    private readonly IUserService _userService = userService;
    private readonly IUserDatabase _userDatabase = userDatabase;
    private readonly TeamDatabase _teamDatabase = teamDatabase;

    public async Task<Unit> Handle(SetPrimaryTeamRequest request, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditTeams);

        var user = await _userDatabase.GetUserAsync(request.UserId, cancellationToken).ConfigureAwait(false);
        // Comparing the nullable IDs also covers clearing: a user with no primary team and a null
        // TeamId returns early.
        if (user == null || user.PrimaryTeamId == request.TeamId)
        {
            return Unit.Value;
        }

        var editorAllowed = await _userService.CheckAllowedOperationsAsync(
            user,
            _userAccessor.User.UserId,
            ServerUserOperation.SetPrimaryTeam,
            cancellationToken).ConfigureAwait(false);
        if (!editorAllowed)
        {
            return Unit.Value;
        }

        if (request.TeamId != null)
        {
            var team = await _teamDatabase.GetAsync(request.TeamId.Value, cancellationToken).ConfigureAwait(false);
            // The != true test treats a team that is not found (null) the same as a team that
            // refuses this user.
            if (team?.CanBePrimaryTeamForUser(request.UserId) != true)
            {
                return Unit.Value;
            }
        }

        await _userService.SetPrimaryTeamAsync(request.UserId, request.TeamId, cancellationToken).ConfigureAwait(false);

        return Unit.Value;
    }
}
