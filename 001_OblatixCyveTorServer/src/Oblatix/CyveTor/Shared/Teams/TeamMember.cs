namespace Oblatix.CyveTor.Shared.Teams;

public sealed record TeamMember(int UserId);
