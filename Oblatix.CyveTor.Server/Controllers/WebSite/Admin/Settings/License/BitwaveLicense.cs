namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

/// <summary>
/// The licence chosen on the licence page: a licence name and key, or trial.
/// </summary>
public record BitwaveLicense(BitwaveLicenseType Type, string? Name, string? Key)
{
    public static readonly BitwaveLicense Trial = new(BitwaveLicenseType.Trial, null, null);

    public static BitwaveLicense Create(string name, string key) => new(BitwaveLicenseType.License, name, key);
}
