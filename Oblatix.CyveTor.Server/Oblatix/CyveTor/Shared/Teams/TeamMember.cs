namespace Oblatix.CyveTor.Shared.Teams;

/// <summary>
/// A user in a team; with an environment id, only that one device of the user.
/// </summary>
public sealed record TeamMember(int UserId, string? EnvironmentId = null);
