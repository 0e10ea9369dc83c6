/*
 * Sets up sign-in for the server in one of two modes chosen from settings, and adds the middleware
 * in the order that applies it.
 */
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.Authentication.CyveTor;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Authentication;

public static class AuthenticationConfigurationExtensions
{
    /// <summary>
    /// Windows sign-in (Negotiate) or the server's own users by cookie, as "web.authentication.type"
    /// says. An API caller without a sign-in gets 401, one without the right gets 403.
    /// </summary>
    public static IServiceCollection AddServerAuthentication(this IServiceCollection services, IGlobalAppSettingsSnapshot settings)
    {
        // Registered in both modes because UserContextMiddleware takes it as a parameter.
        services.AddSingleton<CyveTorAuthenticationModule>();
        services.AddAuthorization();
        if (settings.IsWindowsAuthentication())
        {
            services.AddAuthentication(NegotiateDefaults.AuthenticationScheme).AddNegotiate();
            // The Windows mode returns early, so no cookie scheme is added.
            return services;
        }

        services.AddAuthentication(CyveTorAuthenticationModule.Scheme).AddCookie(CyveTorAuthenticationModule.Scheme, options =>
        {
            options.Cookie.Name = "CyveTor";
            // Replacing the redirects sets only the status code, so no redirect to a sign-in page
            // is sent.
            options.Events.OnRedirectToLogin = context => SetStatusCode(context.Response, StatusCodes.Status401Unauthorized);
            options.Events.OnRedirectToAccessDenied = context => SetStatusCode(context.Response, StatusCodes.Status403Forbidden);
        });
        return services;
    }

    public static WebApplication UseServerAuthentication(this WebApplication app)
    {
        // Order matters: authentication fills context.User, the middleware may clear it, and
        // authorization then judges the possibly cleared user.
        app.UseAuthentication();
        app.UseMiddleware<UserContextMiddleware>();
        app.UseAuthorization();
        return app;
    }

    private static Task SetStatusCode(HttpResponse response, int statusCode)
    {
        response.StatusCode = statusCode;
        return Task.CompletedTask;
    }
}
