using System.Security;

namespace Oblatix.CyveTor.Server.Security;

public static class AuthorizationTokenExtensions
{
    /// <summary>
    /// Whether the operation is held on the whole server (always outside a signed-in user).
    /// </summary>
    public static bool IsAuthorized(this AuthorizationToken token, Operation operation)
        => token == AuthorizationToken.NotSet || token.ServerOperations.Contains(operation);

    /// <summary>
    /// Throws <see cref="SecurityException"/>, answered with 403, when the operation is not held.
    /// </summary>
    public static void AssertAuthorized(this AuthorizationToken token, Operation operation)
    {
        if (!token.IsAuthorized(operation)) throw new SecurityException($"Operation {operation} is not allowed.");
    }
}
