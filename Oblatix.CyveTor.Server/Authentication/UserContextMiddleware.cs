/*
 * Resolves the signed-in principal to a server user on each request and runs the rest of the
 * pipeline inside that user's context scope.
 */
using System.Security.Claims;
using System.Security.Principal;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Oblatix.CyveTor.Server.Authentication.CyveTor;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Authentication;

/// <summary>
/// Runs the rest of a signed-in request in the user's context. A sign-in whose user can no longer
/// sign in (removed, archived, new cookie secret) is dropped, so the request counts as anonymous.
/// </summary>
public class UserContextMiddleware(RequestDelegate next)
{
    public async Task Invoke(HttpContext context, CyveTorAuthenticationModule cyveTorAuthentication, IUserService userService,
        IWindowsUserFinder windowsUserFinder, UserContextFactory userContextFactory, IUserContextScopeFactory userContextScopeFactory)
    {
        // Anonymous requests pass through with no user context.
        if (context.User.Identity?.IsAuthenticated != true)
        {
            await next(context);
            return;
        }

        // Cookie sign-ins are looked up by the module, and Windows identities get or create the
        // matching server user. Any other sign-in yields null and is dropped.
        var user = context.User.Identity.AuthenticationType == CyveTorAuthenticationModule.Scheme
            ? await cyveTorAuthentication.GetUserAsync(context.User, context.RequestAborted)
            : OperatingSystem.IsWindows() && context.User.Identity is WindowsIdentity windowsIdentity
                ? (await userService.GetOrCreateUserAsync(WindowsUser.Create(windowsIdentity, windowsUserFinder.GetUserDetailsAsync), context.RequestAborted)).ServerUser
                : null;
        if (user is not { Deleted: false, ActiveStatus: UserActiveStatus.Active })
        {
            // Only the cookie is signed out; a Windows sign-in is only cleared for this request.
            if (context.User.Identity.AuthenticationType == CyveTorAuthenticationModule.Scheme) await context.SignOutAsync(CyveTorAuthenticationModule.Scheme);
            // A ClaimsIdentity without an authentication type counts as unauthenticated.
            context.User = new ClaimsPrincipal(new ClaimsIdentity());
            await next(context);
            return;
        }

        // The scope is disposed once the rest of the pipeline has finished.
        using (userContextScopeFactory.Create(await userContextFactory.CreateAsync(user, context.RequestAborted)))
            await next(context);
    }
}
