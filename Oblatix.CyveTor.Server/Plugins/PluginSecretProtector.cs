/*
 * Encrypts and decrypts plug-in setting secrets with ASP.NET Core data protection. A single
 * protector, created under a fixed purpose string, does both, so only text protected by this class
 * can be decrypted here.
 */
using Microsoft.AspNetCore.DataProtection;

namespace Oblatix.CyveTor.Server.Plugins;

/// <summary>
/// <see cref="IPluginSecretProtector"/> through the server's data protection keys.
/// </summary>
public class PluginSecretProtector(IDataProtectionProvider dataProtectionProvider) : IPluginSecretProtector
{
    /// <summary>
    /// The purpose string isolates these secrets. Text protected under any other purpose fails to
    /// unprotect here, and changing this string makes stored secrets unreadable.
    /// </summary>
    private readonly IDataProtector _protector = dataProtectionProvider.CreateProtector("CyveTor.Plugins.Settings");

    public string Encrypt(string plainText) => _protector.Protect(plainText);

    public string Decrypt(string encryptedText) => _protector.Unprotect(encryptedText);
}
