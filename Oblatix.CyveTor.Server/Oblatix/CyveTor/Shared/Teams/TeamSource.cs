using Oblatix.CyveTor.Shared.Json;

namespace Oblatix.CyveTor.Shared.Teams;

/// <summary>
/// The outside source of a team by name, with the details its reader needs to read the team.
/// </summary>
public sealed record TeamSource(string Name, ReadOnlyJsonObject Details);
