using System.Security;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// An operation the code refuses (<see cref="AuthorizationTokenExtensions.AssertAuthorized"/>) is
/// answered with 403.
/// </summary>
public class SecurityExceptionFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        if (context.Exception is not SecurityException) return;
        context.Result = new ForbidResult();
        context.ExceptionHandled = true;
    }
}
