namespace Oblatix.CyveTor.Shared.KeySystem;

internal interface ISimpleKeySystemCipher
{
    /// <summary>
    /// What the stored key pair grants, or null when it does not decrypt.
    /// </summary>
    LicenseDetails? Decrypt(string company, string surname);
}
