/*
 * Wraps a license key, a licensed quantity and an optional licensed application name as a
 * System.ComponentModel.License, exposing each through read-only properties; Dispose does nothing.
 */
using System.ComponentModel;
using System.Security.Cryptography;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution;

internal class License : System.ComponentModel.License
{
    private string licenseKey;
    private int quantity;
    private string? licensedAppName;

    public License(string licenseKey, int quantity, string? licensedAppName)
    {
        this.licenseKey = licenseKey;
        this.quantity = quantity;
        this.licensedAppName = licensedAppName;
    }

    public override string LicenseKey => licenseKey;

    /// <summary>
    /// Null when no application name was supplied to the constructor.
    /// </summary>
    public string? LicensedAppName => licensedAppName;

    public int Quantity => quantity;

    public override void Dispose()
    {
    }
}
