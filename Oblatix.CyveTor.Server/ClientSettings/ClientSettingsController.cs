using Oblatix.CyveTor.Server.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;

namespace Oblatix.CyveTor.Server.ClientSettings;

/// <summary>
/// The signed-in user's merged client settings, which the desktop client reads when the ETag of
/// its other requests' CyveTor-Env-ClientSettings-ETag header changes.
/// </summary>
[Route("api/clientSettings")]
[Authorize]
public class ClientSettingsController(IClientSettingsCache clientSettingsCache, IUserAccessor userAccessor) : Controller
{
    [HttpGet("")]
    public IActionResult Get()
    {
        var settings = clientSettingsCache.Get(userAccessor.User.UserId);
        Response.Headers[HeaderNames.ETag] = settings.Etag;
        return settings.Etag == Request.Headers[HeaderNames.IfNoneMatch]
            ? StatusCode(StatusCodes.Status304NotModified)
            : Content(settings.Content, "application/json");
    }
}
