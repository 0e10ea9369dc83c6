/*
 * Maps team resource id strings to team names for the Team resource type. Each call loads all
 * teams once and keys them by TeamId. It then parses each id as an integer. Non-numeric ids and
 * ids with no matching team map to "(unknown team)".
 */
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Storage.StorageLocations;
using Oblatix.CyveTor.Server.Teams.ExternalSources;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Teams;
using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;

namespace Oblatix.CyveTor.Server.Teams;

[ServiceProvider( ResourceType.Team )]
public class TeamResourceNameProvider : IResourceNameProvider
{
    private readonly TeamDatabase _teamDatabase;

    public TeamResourceNameProvider( TeamDatabase teamDatabase ) =>
        _teamDatabase = teamDatabase;

    public async Task<Dictionary<string, string>> GetResourceNamesAsync( IEnumerable<string> resourceIds, CancellationToken cancellationToken )
    {
        // ToDictionary throws if two teams share a TeamId.
        var teams = ( await _teamDatabase.GetAllAsync( cancellationToken ).ConfigureAwait( false ) ).ToDictionary( a => a.TeamId );
        // Duplicate entries in resourceIds make the final ToDictionary throw.
        return resourceIds
            .Select( a => new
            {
                ResourceId = a,
                TeamId = ConvertToTeamId( a )
            } )
            .Select( a => new
            {
                a.ResourceId,
                Team = a.TeamId is null ? null : teams.GetValueOrDefault( a.TeamId.Value )
            } )
            .ToDictionary( a => a.ResourceId, a => a.Team is null ? "(unknown team)" : a.Team.Name );

        // Example: "42" gives 42, while "abc" or "" gives null.
        int? ConvertToTeamId( string a ) =>
            int.TryParse( a, out var teamId ) ? teamId : null;
    }
}
