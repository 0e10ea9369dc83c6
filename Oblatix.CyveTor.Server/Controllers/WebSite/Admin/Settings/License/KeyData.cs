namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

/// <summary>
/// What a licence key grants.
/// </summary>
public record KeyData(bool IsExpired, DateOnly? FreeUpgradeExpirationDate, int? Quantity, string? LicenseKeyHash);
