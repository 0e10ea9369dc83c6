/*
 * Exposes HTTP endpoints under ui-api/license for reading the stored license, checking a candidate
 * name and key, and saving either a license or a trial. Each action first checks the caller's
 * token for the EditSettings operation. Get and Check return null or LicenseCheckResult.Null to an
 * unauthorized caller, while Post relies on AssertAuthorized instead. Reading goes through the
 * license reader, checking through the license data provider, and saving through the license
 * writer, all resolved from the service provider when the controller is built.
 */
using System;
using Oblatix.CyveTor.Server.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

[Route("ui-api/license")]
public class LicenseController : Controller
{
    private readonly ILicenseDataProvider _licenseDataProvider;
    private readonly ILicenseReader _licenseReader;
    private readonly ILicenseWriter _licenseWriter;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    public LicenseController(IServiceProvider serviceProvider, IAuthorizationTokenAccessor authorizationTokenAccessor)
    {
        // GetRequiredService throws if any of these services is not registered, so a missing
        // registration fails at construction rather than inside an action.
        _licenseDataProvider = serviceProvider.GetRequiredService<ILicenseDataProvider>();
        _licenseReader = serviceProvider.GetRequiredService<ILicenseReader>();
        _licenseWriter = serviceProvider.GetRequiredService<ILicenseWriter>();
        _authorizationTokenAccessor = authorizationTokenAccessor;
    }

    [Authorize]
    [HttpGet]
    public LicenseViewModel? Get()
    {
        if (!_authorizationTokenAccessor.Token.IsAuthorized(Operation.EditSettings))
            return null;

        // A null read means no license could be read, and the action returns null.
        var result = _licenseReader.ReadLicense();
        if (result == null)
            return null;

        // Trial responses carry only the type and quantity; name, key, upgrade date and hash stay
        // null.
        if (result.License.Type == BitwaveLicenseType.Trial)
            return new LicenseViewModel { LicenseType = "trial", Quantity = result.KeyData.Quantity };

        // The free-upgrade date is turned into a DateTime at midnight via
        // ToDateTime(TimeOnly.MinValue), and stays null when the key data has none.
        return new LicenseViewModel
        {
            LicenseType = "license",
            LicenseName = result.License.Name,
            LicenseKey = result.License.Key,
            FreeUpgradeExpirationDate = result.KeyData.FreeUpgradeExpirationDate?.ToDateTime(TimeOnly.MinValue),
            Quantity = result.KeyData.Quantity,
            LicenseKeyHash = result.KeyData.LicenseKeyHash
        };
    }

    [Authorize]
    [HttpGet("check")]
    public LicenseCheckResult Check(string licenseName, string licenseKey)
    {
        if (!_authorizationTokenAccessor.Token.IsAuthorized(Operation.EditSettings))
            return LicenseCheckResult.Null;

        try
        {
            // Name and key are trimmed so surrounding whitespace does not fail the check; a null
            // argument stays null through the ?. operator.
            var result = _licenseDataProvider.GetLicenseKeyData(licenseName?.Trim(), licenseKey?.Trim());
            // No key data means InvalidLicenseKey; key data that is expired gives Expired;
            // otherwise the result has no error and carries the upgrade date and quantity.
            return result != null
                ? result.IsExpired
                    ? LicenseCheckResult.Expired
                    : new LicenseCheckResult(null,
                        result.FreeUpgradeExpirationDate?.ToDateTime(TimeOnly.MinValue),
                        result.Quantity)
                : LicenseCheckResult.InvalidLicenseKey;
        }
        catch (SHA1EncryptionNotSupportedException)
        {
            // The SHA1 exception becomes its own result instead of failing the request.
            return LicenseCheckResult.SHA1NotSupported;
        }
    }

    [Authorize]
    [HttpPost]
    public async Task Post([FromBody] LicensePostViewModel viewModel, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditSettings);
        // Any other LicenseType, including null, matches no case and writes nothing.
        switch (viewModel.LicenseType)
        {
            case "license":
                // Name and key are passed as sent, without the trimming Check applies.
                await _licenseWriter
                    .WriteLicenseAsync(
                        BitwaveLicense.Create(viewModel.LicenseName!, viewModel.LicenseKey!),
                        cancellationToken).ConfigureAwait(false);
                break;
            case "trial":
                // The trial branch writes the shared BitwaveLicense.Trial value and ignores any
                // name or key in the body.
                await _licenseWriter
                    .WriteLicenseAsync(BitwaveLicense.Trial, cancellationToken).ConfigureAwait(false);
                break;
        }
    }
}

/// <summary>
/// Request body for Post; LicenseType picks the branch, and name and key are read only for
/// "license".
/// </summary>
public class LicensePostViewModel
{
    public string? LicenseType { get; set; }
    public string? LicenseName { get; set; }
    public string? LicenseKey { get; set; }
}

/// <summary>
/// Response for Get; a trial fills only LicenseType and Quantity.
/// </summary>
public class LicenseViewModel
{
    public string? LicenseType { get; set; }
    public string? LicenseName { get; set; }
    public string? LicenseKey { get; set; }
    public DateTime? FreeUpgradeExpirationDate { get; set; }
    public int? Quantity { get; set; }
    public string? LicenseKeyHash { get; set; }
}
