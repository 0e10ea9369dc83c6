namespace Oblatix.CyveTor.Shared.KeySystem;

/// <summary>
/// The stored licence value with what it grants; <see cref="NoneLicense"/> is the choice of no key.
/// </summary>
internal record LicenseKey(LicenseValue LicenseValue, LicenseDetails Details)
{
    public static readonly LicenseKey NoneLicense = new(LicenseValue.NoneLicense, new LicenseDetails(false, null, null, ""));
}
