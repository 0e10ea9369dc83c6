/*
 * Hashes and verifies passwords. The iteration count is stored with each hash, so verification
 * uses the stored count, and changing Iterations affects only hashes made afterwards.
 */
using System.Security.Cryptography;

namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// Salted PBKDF2 (SHA-256) password hashes, stored as "iterations.salt.hash".
/// </summary>
public class PasswordHasher
{
    private const int Iterations = 100_000;

    public string HashPassword(string password)
    {
        // A new random 16-byte salt on each call, so equal passwords get different salts.
        var salt = RandomNumberGenerator.GetBytes(16);
        return $"{Iterations}.{Convert.ToBase64String(salt)}.{Convert.ToBase64String(Hash(password, salt, Iterations))}";
    }

    public bool VerifyPassword(string passwordHash, string password)
    {
        var parts = passwordHash.Split('.');
        // A string without exactly three parts fails, and one whose number or Base64 is malformed
        // throws. FixedTimeEquals takes the same time wherever the bytes differ.
        return parts.Length == 3 && CryptographicOperations.FixedTimeEquals(
            Hash(password, Convert.FromBase64String(parts[1]), int.Parse(parts[0])), Convert.FromBase64String(parts[2]));
    }

    private static byte[] Hash(string password, byte[] salt, int iterations)
        => Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA256, 32);
}
