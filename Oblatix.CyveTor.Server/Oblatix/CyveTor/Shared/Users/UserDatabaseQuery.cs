namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// Which users to read: by default every user that is not marked as deleted, archived ones
/// included.
/// </summary>
public sealed record UserDatabaseQuery
{
    public static readonly UserDatabaseQuery All = new();

    /// <summary>
    /// Null reads every user.
    /// </summary>
    public IReadOnlyCollection<int>? UserIds { get; init; }

    public (string UserType, string UserKey)? UserTypeAndKey { get; init; }

    public bool IncludeArchived { get; init; } = true;

    public bool IncludeMarkedAsDeleted { get; init; }

    public UserDatabaseQuery WithUserIds(params int[] userIds) => this with { UserIds = userIds };

    public UserDatabaseQuery WithUserId(int userId) => WithUserIds(userId);

    public UserDatabaseQuery WithUserTypeAndKey(string userType, string userKey) => this with { UserTypeAndKey = (userType, userKey) };

    public bool Matches(ServerUser user)
        => (UserIds is null || UserIds.Contains(user.UserId))
           && (UserTypeAndKey is null || (user.UserType == UserTypeAndKey.Value.UserType && user.UserKey == UserTypeAndKey.Value.UserKey))
           && (IncludeArchived || user.ActiveStatus != UserActiveStatus.Archived)
           && (IncludeMarkedAsDeleted || !user.Deleted);
}
