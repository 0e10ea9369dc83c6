namespace Oblatix.CyveTor.Shared.KeySystem;

/// <summary>
/// The key system's cipher. Its key is not in the code, so no key pair is decrypted.
/// </summary>
internal class SimpleKeySystemCipher : ISimpleKeySystemCipher
{
    public LicenseDetails? Decrypt(string company, string surname)
        => throw new NotSupportedException("The key system's cipher key is not in the code.");
}
