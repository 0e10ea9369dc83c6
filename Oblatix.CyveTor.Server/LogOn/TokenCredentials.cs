using Oblatix.CyveTor.Shared.Users.Authentication;

namespace Oblatix.CyveTor.Server.LogOn;

/// <summary>
/// Between a secret as the user holds it and as it is stored.
/// </summary>
public static class TokenCredentials
{
    /// <summary>The secret as the user holds it, from its stored form.</summary>
    public static string Compute(string storedSecret) => SecretEncoding.Decode(storedSecret);

    /// <summary>The stored form of a secret the user holds.</summary>
    public static string Parse(string secret) => SecretEncoding.Encode(secret);
}
