using Oblatix.CyveTor.Shared.KeySystem;

namespace Oblatix.CyveTor.Server.ClientSettings.Dto;

/// <summary>
/// A licence for the client settings: a key to add ("company", tab, "surname"), or the choice of
/// no key.
/// </summary>
public class LicenseAddDto
{
    public LicenseAction Action { get; set; }

    public string License { get; set; }

    /// <summary>
    /// The stored form: the key, or "none".
    /// </summary>
    public string Transform() => Action == LicenseAction.Add ? License : LicenseValue.NoneLicense.ToSettingString();
}
