/*
 * Joins a user type and key with a slash: ("a", "b") gives "a/b".
 */
namespace Oblatix.CyveTor.Shared.Users;

public static class UserTypeAndKey
{
    public static string Format(string userType, string userKey) => userType + "/" + userKey;
}
