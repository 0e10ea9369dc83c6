/*
 * Keeps only a server user's id for authorization.
 */
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

public sealed record AuthorizationUser(int UserId)
{
    public static AuthorizationUser Create(ServerUser user) => new(user.UserId);
}
