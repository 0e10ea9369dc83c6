/*
 * Hashes a license key with MD5 over its UTF-8 bytes; the 16-byte digest always comes back as a
 * 24-character Base64 string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Oblatix.CyveTor.Server.Licensing;

public static class LicenseKeyHashGenerator
{
	private static readonly HashAlgorithm HashAlgorithm = MD5.Create();

	public static string GenerateHash(string licenseKey)
	{
		return Convert.ToBase64String(HashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(licenseKey)));
	}
}
