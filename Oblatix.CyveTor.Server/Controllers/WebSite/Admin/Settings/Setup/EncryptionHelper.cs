namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup;

/// <summary>
/// The encryption of the passwords and licence in client settings, with the key the desktop
/// clients share.
/// </summary>
public static class EncryptionHelper
{
    public static string Encrypt(string value)
        => throw new NotSupportedException("The key the desktop clients share is not in the code.");

    public static string Decrypt(string value)
        => throw new NotSupportedException("The key the desktop clients share is not in the code.");
}
