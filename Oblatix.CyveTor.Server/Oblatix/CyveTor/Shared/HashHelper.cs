using System.Security.Cryptography;
using System.Text;

namespace Oblatix.CyveTor.Shared;

public static class HashHelper
{
    /// <summary>
    /// The SHA-256 hash of the text's UTF-8 bytes, in Base64.
    /// </summary>
    public static string GetHashAsBase64String(this string value)
        => Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(value)));

    /// <summary>
    /// The key of an icon by which the pages fetch it.
    /// </summary>
    public static string GetIconHash(this string icon) => icon.GetHashAsBase64String();
}
