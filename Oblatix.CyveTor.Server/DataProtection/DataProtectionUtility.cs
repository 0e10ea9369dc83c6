/*
 * Encrypts and decrypts XML elements with AES, using a key and IV held in static fields that
 * SetKey and SetNonSecretKey fill in. If either call has not been made, Encrypt and Decrypt throw
 * InvalidOperationException. The same key and IV serve every call, so output written under one
 * pair decrypts only under that pair.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace Oblatix.CyveTor.Server.DataProtection;

internal static class DataProtectionUtility
{
    internal static void SetKey(byte[] key)
    {
        GetKeyFunc = () => key;
    }

    internal static void SetNonSecretKey(byte[] nonSecret)
    {
        GetNonSecretKeyFunc = () => nonSecret;
    }

    public static byte[] Encrypt(XElement element)
    {
        if (GetKeyFunc == null || GetNonSecretKeyFunc == null) {
            throw new InvalidOperationException("GetKeyFunc and/or GetNonSecretKeyFunc hasn't been set yet.");
        }

        using var aesProvider = Aes.Create();

        // Aes.Create defaults to CBC with PKCS7 padding; the key must be 16, 24 or 32 bytes and
        // the IV 16.
        using var transform = aesProvider.CreateEncryptor(GetKeyFunc(), GetNonSecretKeyFunc());
        using var ms = new MemoryStream();
        byte[] result;

        using (var cs = new CryptoStream(ms, transform, CryptoStreamMode.Write)) {
            element.Save(cs);

            cs.FlushFinalBlock();

            result = ms.ToArray();

            ms.Position = 0;
        }

        return result;
    }

    public static XElement Decrypt(byte[] raw)
    {
        if (GetKeyFunc == null || GetNonSecretKeyFunc == null) {
            throw new InvalidOperationException(nameof(GetKeyFunc) + " and/or " + nameof(GetNonSecretKeyFunc) + " hasn't been set yet.");
        }

        using var aesProvider = Aes.Create();

        using var transform = aesProvider.CreateDecryptor(GetKeyFunc(), GetNonSecretKeyFunc());
        using var ms = new MemoryStream();
        XElement result;

        using (var cs = new CryptoStream(ms, transform, CryptoStreamMode.Write)) {
            cs.Write(raw);

            // Flushing the final block checks the padding, so a wrong key or a damaged file can
            // throw here.
            cs.FlushFinalBlock();

            ms.Position = 0;

            result = XElement.Load(ms);
        }

        return result;
    }

    private static Func<byte[]>? GetKeyFunc;
    private static Func<byte[]>? GetNonSecretKeyFunc;
}
