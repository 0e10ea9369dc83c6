using Oblatix.CyveTor.Shared.KeySystem;

namespace Oblatix.CyveTor.Server.Helpers.Licensing;

/// <summary>
/// The server's licence. No stored key is read yet, so the server runs unlicensed.
/// </summary>
internal class ServerLicenseReader : IServerLicenseReader
{
    public LicenseKey? GetLicenseInfo() => null;
}
