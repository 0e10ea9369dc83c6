using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

namespace Oblatix.CyveTor.Shared.AppSettings;

public static class LicenseSettingsExtensions
{
    /// <summary>
    /// "license": the licence chosen on the licence page; none by default.
    /// </summary>
    public static BitwaveLicense? GetLicense(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<BitwaveLicense>("license");

    public static void SetLicense(this IGlobalAppSettingsUpdater updater, BitwaveLicense license)
        => updater.Update("license", license);
}
