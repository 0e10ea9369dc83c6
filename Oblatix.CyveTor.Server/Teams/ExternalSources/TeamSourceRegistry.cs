namespace Oblatix.CyveTor.Server.Teams.ExternalSources;

/// <summary>
/// The registered readers of outside team sources, by source name.
/// </summary>
public class TeamSourceRegistry(IEnumerable<IExternalSourceTeamReader> readers)
{
    public IExternalSourceTeamReader? GetExternalSourceTeamReader(string sourceName) => readers.FirstOrDefault(a => a.SourceName == sourceName);
}
