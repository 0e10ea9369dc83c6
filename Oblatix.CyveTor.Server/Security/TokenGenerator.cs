using System.Security.Cryptography;

namespace Oblatix.CyveTor.Server.Security;

public class TokenGenerator
{
    /// <summary>
    /// A new random secret, URL-safe.
    /// </summary>
    public string Generate() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
}
