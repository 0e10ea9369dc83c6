/*
 * Stores a BitwaveLicense asynchronously; the given token can cancel it.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

public interface ILicenseWriter
{
    Task WriteLicenseAsync(BitwaveLicense license, CancellationToken cancellationToken);
}
