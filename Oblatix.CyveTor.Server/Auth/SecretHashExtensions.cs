/*
 * Hashes a string's UTF-8 bytes with SHA-256 into 64 uppercase hex characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace Oblatix.CyveTor.Server.Auth;

public static class SecretHashExtensions
{
    public static string HashSHA256(this string value) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
}
