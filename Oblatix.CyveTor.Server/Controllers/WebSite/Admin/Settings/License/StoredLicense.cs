namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

/// <summary>
/// The stored licence with what its key grants.
/// </summary>
public record StoredLicense(BitwaveLicense License, KeyData KeyData);
