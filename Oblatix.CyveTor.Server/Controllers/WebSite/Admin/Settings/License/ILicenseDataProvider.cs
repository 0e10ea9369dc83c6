namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

public interface ILicenseDataProvider
{
    /// <summary>
    /// What the key grants, or null when the name and key are not a valid licence.
    /// </summary>
    KeyData? GetLicenseKeyData(string? licenseName, string? licenseKey);
}
