using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

/// <summary>
/// The allowed operations of many users, from one builder sharing the sign-in type, the current
/// user and the seat check.
/// </summary>
public class UsersAllowedOperationsBuilder(UserAllowedOperationsBuilder userAllowedOperationsBuilder)
{
    public IReadOnlySet<ServerUserOperation> GetAllowedOperations(ServerUser user) => userAllowedOperationsBuilder.GetAllowedOperations(user);

    public IReadOnlySet<ServerUserOperation> GetAllowedGroupsOperationsForUser(ServerUser user) => GetAllowedOperations(user);
}
