namespace Oblatix.CyveTor.Shared.Teams;

public sealed record Team
{
    public int TeamId { get; init; }
    public string Name { get; init; } = "";
    public TeamMember[] Members { get; init; } = [];

    public Team RemoveMember(int userId) => this with { Members = Members.Where(a => a.UserId != userId).ToArray() };
}
