using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;
using Microsoft.AspNetCore.Mvc;
using System.Collections;
using System.Reflection;
using System.Text.Json;

namespace Oblatix.CyveTor.Server.Ui;

/// <summary>
/// Entry point for browser requests: the name in the route selects a request type, its UiRequest
/// attribute decides access, and the mediator result decides the response shape.
/// </summary>
[ApiController]
[Route("ui-api/requests")]
public class UiRequestsController : ControllerBase
{
  private readonly RequestTypeCache _requestTypeCache;
  private readonly IMediator _mediator;
  private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

  public UiRequestsController(RequestTypeCache requestTypeCache, IMediator mediator, IAuthorizationTokenAccessor authorizationTokenAccessor)
  {
    _requestTypeCache = requestTypeCache;
    _mediator = mediator;
    _authorizationTokenAccessor = authorizationTokenAccessor;
  }

  [HttpPost("{requestName}")]
  public async Task<ActionResult> Post(string requestName, CancellationToken cancellationToken)
  {
    var type = _requestTypeCache.GetType(requestName);
    var attribute = type?.GetCustomAttribute<UiRequestAttribute>(false);
    // A type without the UiRequest attribute is treated as unknown, so only types marked with it
    // can be reached from the browser.
    if (type == null || attribute == null)
      return NotFound($"Request '{requestName}' not found");

    if (attribute.Access != UiRequestAccess.Anonymous)
    {
      // No token means the caller is not signed in (401); a token lacking a required operation
      // gets 403 instead.
      if (_authorizationTokenAccessor.Token == AuthorizationToken.NotSet)
        return Unauthorized();

      var requiredOperations = GetRequiredOperations(attribute.Access);

      foreach (var requiredOperation in requiredOperations)
      {
        if (!_authorizationTokenAccessor.Token.IsAuthorized(requiredOperation))
          return Forbid();
      }
    }

    // An empty JSON "null" body deserializes to null and is rejected here rather than being passed
    // to the mediator; a body that doesn't fit the request (broken JSON, an unknown enum name, a
    // date in another form) is refused as invalid input too.
    object request;
    try
    {
      request = await JsonSerializer.DeserializeAsync(Request.Body, type, UiRequestJsonOptions.Default, cancellationToken)
        ?? throw new ArgumentValidationException($"Request '{requestName}' cannot be null.");
    }
    catch (JsonException e)
    {
      return BadRequest(e.Message);
    }

    // The cast assumes the mediator always returns a Task of object, even for handlers declared
    // with a concrete response type.
    var result = await (Task<object?>)_mediator.SendAsync(request, cancellationToken);


    // Unit or null marks a handler with no payload, so an empty 200 is returned.
    if (result is Unit or null)
    {
      return Ok();
    }
    else
    {
      var asyncEnumerableTypes = result.GetType().EnumerateInterfaceTypes(typeof(IAsyncEnumerable<>)).ToArray();
      // Only a result that implements exactly one IAsyncEnumerable is streamed; with none or
      // several it falls through to the normal JSON path.
      if (asyncEnumerableTypes.Length == 1)
      {
        Response.ContentType = "application/x-ndjson";

        // It is impossible to cast to typed IAsyncEnumerable<T>, so we use reflection to call the correct WriteToNdJsonStreamAsync method
        var asyncEnumerableType = asyncEnumerableTypes.First();
        var itemType = asyncEnumerableType.GetGenericArguments().Single();
        var writeToNdJsonStreamMethod = typeof(AsyncEnumerableUiRequestExtensions).GetMethod("WriteToNdJsonStreamAsync")
          ?? throw new InvalidOperationException("WriteToNdJsonStreamAsync method not found");

        await (Task)writeToNdJsonStreamMethod
          .MakeGenericMethod(itemType)
          .Invoke(null, [result, Response.Body, cancellationToken])!;

        // The body has already been written, so returning Empty keeps MVC from writing anything
        // more.
        return Empty;
      }

      if (result is ActionResult actionResult)
        return actionResult;

      // A result that is not an ActionResult is serialized with the UI JSON formatter.
      var objectResult = new ObjectResult(result);
      objectResult.Formatters.Add(UiRequestJsonOutputFormatter.Default);

      return objectResult;
    }
  }

  /// <summary>
  /// Private needs only UiAccess; every other non-anonymous level also needs UiReportsAccess.
  /// Anonymous yields nothing.
  /// </summary>
  private static IEnumerable<Operation> GetRequiredOperations(UiRequestAccess requestAccess)
  {
    if (requestAccess != UiRequestAccess.Anonymous)
    {
      yield return Operation.UiAccess;

      if (requestAccess != UiRequestAccess.Private)
        yield return Operation.UiReportsAccess;
    }
  }
}
