using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Services;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

/// <summary>
/// The licence of the client settings' licence data, saved through <see cref="AutoUpdateService"/>:
/// an added key that does not check is refused with 400.
/// </summary>
[Route("ui-api/license/clientSettings")]
[Authorize]
public class LicenseClientSettingsController(IServiceProvider serviceProvider, IAuthorizationTokenAccessor authorizationTokenAccessor) : Controller
{
    [HttpPost]
    public Task Post([FromBody] LicenseAddDto license, CancellationToken cancellationToken)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditSettings);
        return serviceProvider.GetRequiredService<AutoUpdateService>().SaveLicenseToDatabaseAsync(license, cancellationToken);
    }
}
