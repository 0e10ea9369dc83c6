namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

public interface ILicenseReader
{
    /// <summary>
    /// The stored licence, or null when none is stored or its key is not valid.
    /// </summary>
    StoredLicense? ReadLicense();
}
