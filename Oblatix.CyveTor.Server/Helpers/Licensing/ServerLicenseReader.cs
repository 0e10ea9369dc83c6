using Oblatix.CyveTor.Shared.KeySystem;

namespace Oblatix.CyveTor.Server.Helpers.Licensing;

/// <summary>
/// The server's licence: the client settings' licence as <see cref="LicenseKeyGetter"/> reads it.
/// The key system's cipher has no key, so a stored key pair gives no licence.
/// </summary>
internal class ServerLicenseReader(LicenseKeyGetter licenseKeyGetter) : IServerLicenseReader
{
    public LicenseKey? GetLicenseInfo()
    {
        try
        {
            return licenseKeyGetter.GetLicenseKey();
        }
        catch (NotSupportedException)
        {
            return null;
        }
    }
}
