using Oblatix.CyveTor.Shared.Json;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Teams.ExternalSources;

/// <summary>
/// Reads the teams of one outside source.
/// </summary>
public interface IExternalSourceTeamReader
{
    string SourceName { get; }

    /// <summary>
    /// The team the source details name, with the ids of the users among its members; null when
    /// the source no longer has it.
    /// </summary>
    Task<ExternalSourceTeam?> GetAsync(ReadOnlyJsonObject sourceDetails, ServerUser[] users, CancellationToken cancellationToken);
}
