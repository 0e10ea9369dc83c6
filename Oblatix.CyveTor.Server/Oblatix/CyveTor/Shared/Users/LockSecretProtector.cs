using Oblatix.CyveTor.Shared.Users.Authentication;

namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// The stored form of a lock secret, the one the unlock decodes.
/// </summary>
public static class LockSecretProtector
{
    public static string Protect(string lockSecret) => SecretEncoding.Encode(lockSecret);
}
