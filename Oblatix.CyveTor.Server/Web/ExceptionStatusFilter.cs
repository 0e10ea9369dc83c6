using System.Data;
using System.Security;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.Web;

/// <summary>
/// The code's own refusals become answers: an operation the token refuses
/// (<see cref="Security.AuthorizationTokenExtensions.AssertAuthorized"/>) 403, something missing 404,
/// invalid arguments or operations 400 with their message, a record changed since it was read 409.
/// </summary>
public class ExceptionStatusFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        context.Result = context.Exception switch
        {
            SecurityException => new ForbidResult(),
            NotFoundException => new NotFoundObjectResult(context.Exception.Message),
            ArgumentValidationException or OperationValidationException or ArgumentException => new BadRequestObjectResult(context.Exception.Message),
            DBConcurrencyException => new ConflictObjectResult(context.Exception.Message),
            _ => null
        };
        context.ExceptionHandled = context.Result != null;
    }
}
