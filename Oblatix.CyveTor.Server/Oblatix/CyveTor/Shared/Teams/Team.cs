namespace Oblatix.CyveTor.Shared.Teams;

public sealed record Team
{
    public int TeamId { get; init; }
    public string Name { get; init; } = "";
    public TeamMember[] Members { get; init; } = [];
    /// <summary>
    /// The outside source the team follows (e.g. a directory group); null for a team kept by hand.
    /// </summary>
    public TeamSource? Source { get; init; }

    public static Team CreateNew(string name, TeamSource source) => new() { Name = name, Source = source };

    public Team AddMembers(IEnumerable<TeamMember> members) => this with { Members = Members.Concat(members).ToArray() };

    public Team SetMembers(IEnumerable<TeamMember> members) => this with { Members = members.ToArray() };

    public Team UpdateName(string name) => this with { Name = name };

    public Team RemoveMember(int userId) => this with { Members = Members.Where(a => a.UserId != userId).ToArray() };
}
