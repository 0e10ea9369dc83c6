/*
 * Value-equal record holding a source name and a details string.
 */
namespace Oblatix.CyveTor.Server.Teams.ExternalSources;

public record CreateExternalTeamSource( string SourceName, string CreateTeamSourceDetails );
