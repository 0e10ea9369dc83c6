using Microsoft.AspNetCore.Http;

namespace Oblatix.CyveTor.Server.Setup;

/// <summary>
/// Answers 404 to every request outside the random path base, so setup is reached only through the
/// printed URL.
/// </summary>
public class SetupMiddleware(RequestDelegate next, string pathBase)
{
    public Task InvokeAsync(HttpContext context)
    {
        if (context.Request.PathBase != pathBase)
        {
            context.Response.StatusCode = StatusCodes.Status404NotFound;
            return Task.CompletedTask;
        }
        return next(context);
    }
}
