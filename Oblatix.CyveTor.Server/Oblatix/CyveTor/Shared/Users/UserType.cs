namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// The server's own users' type (<see cref="CyveTorUser.UserType"/>).
/// </summary>
public static class UserType
{
    public const string CyveTor = "CyveTor";
}
