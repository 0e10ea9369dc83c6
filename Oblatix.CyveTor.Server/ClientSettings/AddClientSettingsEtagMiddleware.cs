/*
 * For authenticated users whose Accept header asks for v3 client settings, adds the ETag of that
 * user's cached settings to the response, then always continues the pipeline.
 */
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Security;
using Microsoft.AspNetCore.Http;

namespace Oblatix.CyveTor.Server.ClientSettings;

public class AddClientSettingsEtagMiddleware
{
    private readonly RequestDelegate _next;
    private readonly IClientSettingsCache _clientSettingsCache;

    public AddClientSettingsEtagMiddleware(RequestDelegate next, IClientSettingsCache clientSettingsCache)
    {
        _next = next;
        _clientSettingsCache = clientSettingsCache;
    }

    public async Task Invoke(HttpContext context, IUserAccessor userAccessor)
    {
        if (userAccessor.HasValue)
        {
            // Add the Etag to the response if the client accepts v3 client settings.
            if (context.Request.Headers["Accept"].Equals("application/vnd.cyvetor.v3+json"))
            {
                var clientSettings = _clientSettingsCache.Get(userAccessor.User.UserId);

                context.Response.Headers["CyveTor-Env-ClientSettings-ETag"] = clientSettings.Etag;
            }
        }

        await _next.Invoke(context);
    }
}
