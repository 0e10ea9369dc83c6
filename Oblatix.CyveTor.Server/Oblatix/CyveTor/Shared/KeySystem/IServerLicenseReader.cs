namespace Oblatix.CyveTor.Shared.KeySystem;

internal interface IServerLicenseReader
{
    /// <summary>
    /// The server's valid licence, or null when it has none.
    /// </summary>
    LicenseKey? GetLicenseInfo();
}
