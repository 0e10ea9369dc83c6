using System.Text;

namespace Oblatix.CyveTor.Shared.Users.Authentication;

/// <summary>
/// The one stored form of the lock, reset, token and cookie secrets. It is reversible, because a
/// locked user's activation mail is sent again with its lock secret.
/// </summary>
public static class SecretEncoding
{
    public static string Encode(string secret) => Convert.ToBase64String(Encoding.UTF8.GetBytes(secret));

    public static string Decode(string encodedSecret) => Encoding.UTF8.GetString(Convert.FromBase64String(encodedSecret));
}
