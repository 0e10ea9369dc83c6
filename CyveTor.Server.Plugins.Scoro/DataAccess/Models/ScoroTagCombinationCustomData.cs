namespace CyveTor.Server.Plugins.Scoro.DataAccess.Models;

/// <summary>
/// What a stored tag combination keeps of its task, as JSON.
/// </summary>
public record ScoroTagCombinationCustomData(int EventId, int ProjectId);
