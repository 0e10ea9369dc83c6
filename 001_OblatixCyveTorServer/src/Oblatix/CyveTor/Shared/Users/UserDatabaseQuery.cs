namespace Oblatix.CyveTor.Shared.Users;

public sealed record UserDatabaseQuery
{
    public static readonly UserDatabaseQuery All = new();

    /// <summary>
    /// Null reads every user.
    /// </summary>
    public IReadOnlyCollection<int>? UserIds { get; init; }

    public UserDatabaseQuery WithUserIds(params int[] userIds) => this with { UserIds = userIds };
}
