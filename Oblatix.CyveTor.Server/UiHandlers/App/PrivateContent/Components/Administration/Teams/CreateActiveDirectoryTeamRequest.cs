/*
 * Creates a team that mirrors an Active Directory group, given by a domain name and a group SID,
 * for an administrator with EditTeams rights. The request becomes an external team source. Its
 * source name picks a reader from the registry, and its details are parsed as JSON and passed to
 * that reader with all users. The reader's result supplies the team name and the member user IDs,
 * and the team is saved only if no team already has that name.
 */
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Teams.ExternalSources;
using Oblatix.CyveTor.Server.Teams.ExternalSources.ActiveDirectory;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Json;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Teams;

[UiRequest(UiRequestAccess.PrimaryAndAdditionalWebSite)]
public record CreateActiveDirectoryTeamRequest(string DomainName, string GroupSid) : IRequest<Unit>;

public class CreateActiveDirectoryTeamRequestHandler(
    IUserDatabase userDatabase,
    TeamSourceRegistry teamSourceRegistry,
    TeamDatabase teamDatabase,
    IAuthorizationTokenAccessor authorizationTokenAccessor) : IRequestHandler<CreateActiveDirectoryTeamRequest, Unit>
{
    private readonly IUserDatabase _userDatabase = userDatabase;
    private readonly TeamSourceRegistry _teamSourceRegistry = teamSourceRegistry;
    private readonly TeamDatabase _teamDatabase = teamDatabase;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor = authorizationTokenAccessor;

    public async Task<Unit> Handle(CreateActiveDirectoryTeamRequest request, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditTeams);

        var externalTeamSource = ActiveDirectoryTeamSource.CreateExternalGroupSource(request.DomainName, request.GroupSid);
        await CreateExternalTeam(externalTeamSource, cancellationToken).ConfigureAwait(false);
        return Unit.Value;
    }

    private async Task CreateExternalTeam(CreateExternalTeamSource externalTeamSource, CancellationToken cancellationToken)
    {
        var externalSourceTeamReader = _teamSourceRegistry.GetExternalSourceTeamReader(externalTeamSource.SourceName);
        // If no reader is registered for the source name, nothing is created and the request still
        // completes without an error.
        if (externalSourceTeamReader is null)
        {
            return;
        }

        var users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);

        var teamSourceDetails = ReadOnlyJsonObject.Parse(externalTeamSource.CreateTeamSourceDetails);
        if (teamSourceDetails is null)
        {
            throw new InvalidOperationException("Failed to create external team with values " + externalTeamSource.CreateTeamSourceDetails.ToDotNetJson() + ".");
        }

        // A null source team also ends the request quietly, with no team created.
        var sourceTeam = await externalSourceTeamReader.GetAsync(teamSourceDetails, users, cancellationToken).ConfigureAwait(false);
        if (sourceTeam is null)
        {
            return;
        }

        var teams = await _teamDatabase.GetAllAsync(CancellationToken.None);
        // Names are compared ignoring case, so an existing team "Ops" blocks a new team "OPS".
        // Both the team fetch and the save use CancellationToken.None, so cancelling the request
        // does not stop them.
        var sourceTeamExist = teams.Any(a => a.Name.Equals(sourceTeam.Name, StringComparison.OrdinalIgnoreCase));
        if (sourceTeamExist)
        {
            throw new InvalidOperationException("Team with name " + sourceTeam.Name + " already exists.");
        }

        // The stored TeamSource keeps the same parsed details used for the lookup, and each user
        // ID from the source team becomes one TeamMember.
        var team = Team.CreateNew(sourceTeam.Name, new TeamSource(externalTeamSource.SourceName, teamSourceDetails))
            .AddMembers(sourceTeam.UserIds.Select(a => new TeamMember(a)));

        await _teamDatabase.SaveAsync(team, CancellationToken.None);
    }
}
