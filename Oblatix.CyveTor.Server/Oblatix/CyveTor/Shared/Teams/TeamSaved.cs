namespace Oblatix.CyveTor.Shared.Teams;

/// <summary>
/// A team as it was saved.
/// </summary>
public sealed record TeamSaved(Team Team);
