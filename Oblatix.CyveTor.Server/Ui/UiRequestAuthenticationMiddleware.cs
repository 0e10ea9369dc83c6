/*
 * Authenticates a request early when it targets the UI request endpoint and the named request type
 * is marked for non-anonymous access, then passes control to the next middleware. The default
 * authorization policy is handed to the policy evaluator, which sets the authenticated user on the
 * context. The authentication result is discarded, so the request is never rejected here.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Server.Ui;

public class UiRequestAuthenticationMiddleware
{
    private readonly RequestDelegate _next;

    public UiRequestAuthenticationMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task Invoke(HttpContext context)
    {
        // Route data must already be set by routing for this to find the request name. For any
        // other endpoint the name is null and nothing is authenticated.
        var requestName = GetUiRequestName(context.GetRouteData());
        if (requestName != null)
        {
            await AuthenticateUiRequestAsync(context, requestName);
        }

        await _next(context);
    }

    /// <summary>
    /// Returns a name only for the UiRequests controller's Post action. Every other route gives
    /// null.
    /// </summary>
    private static string? GetUiRequestName(RouteData routeData)
    {
        // the ui-api/requests/{requestName} endpoint
        if (routeData.Values["controller"] as string == "UiRequests" && routeData.Values["action"] as string == "Post")
        {
            return routeData.Values["requestName"] as string;
        }

        return null;
    }

    private static async Task AuthenticateUiRequestAsync(HttpContext context, string requestName)
    {
        // An unknown request name yields a null type, so the request goes on without
        // authentication.
        var requestType = context.RequestServices.GetRequiredService<RequestTypeCache>().GetType(requestName);
        // The attribute is read without inheritance. A type with no attribute of its own is
        // treated like an anonymous one.
        var attribute = requestType?.GetCustomAttribute<UiRequestAttribute>(false);
        if (attribute != null && attribute.Access != UiRequestAccess.Anonymous)
        {
            var authorizationPolicyProvider = context.RequestServices.GetRequiredService<IAuthorizationPolicyProvider>();
            var authorizationPolicy = await authorizationPolicyProvider.GetDefaultPolicyAsync();
            var policyEvaluator = context.RequestServices.GetRequiredService<IPolicyEvaluator>();
            await policyEvaluator.AuthenticateAsync(authorizationPolicy, context);
        }
    }
}
