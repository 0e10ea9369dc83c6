/*
 * Record pairing a team name with a read-only set of integer user ids.
 */
namespace Oblatix.CyveTor.Server.Teams.ExternalSources;
    public record ExternalSourceTeam( string Name, IReadOnlySet<int> UserIds );
