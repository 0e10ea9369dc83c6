namespace Oblatix.CyveTor.Server;

/// <summary>
/// Protects the plug-ins' secrets (client secrets, refresh tokens) kept in the settings: only the
/// encrypted text is stored.
/// </summary>
public interface IPluginSecretProtector
{
    string Encrypt(string plainText);

    /// <summary>
    /// Throws for a text not encrypted with this server's keys.
    /// </summary>
    string Decrypt(string encryptedText);
}
