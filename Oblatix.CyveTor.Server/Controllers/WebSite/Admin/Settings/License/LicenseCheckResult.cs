/*
 * Carries the outcome of a license key check: an error message on failure, or on success a null
 * message with the free-upgrade expiration date and licensed quantity.
 */
using System;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

public class LicenseCheckResult
{
    public LicenseCheckResult(string? errorMessage, DateTime? freeUpgradeExpirationDate, int? quantity)
    {
        ErrorMessage = errorMessage;
        FreeUpgradeExpirationDate = freeUpgradeExpirationDate;
        Quantity = quantity;
    }

    /// <summary>
    /// Null has no error and no data; the controller returns it when the caller lacks the
    /// EditSettings permission.
    /// </summary>
    public static LicenseCheckResult Null = new LicenseCheckResult(null, null, null);
    public static LicenseCheckResult InvalidLicenseKey = new LicenseCheckResult("Invalid", null, null);
    public static LicenseCheckResult Expired = new LicenseCheckResult("Expired", null, null);
    public static LicenseCheckResult SHA1NotSupported = new LicenseCheckResult("SHA1NotSupported", null, null);
    public string? ErrorMessage { get; }
    public DateTime? FreeUpgradeExpirationDate { get; }
    public int? Quantity { get; }
}
