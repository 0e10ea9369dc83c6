using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Security;

namespace Oblatix.CyveTor.Server.ClientEvents;

/// <summary>
/// The signed-in user's client events as a server-sent event stream, one event name per message.
/// </summary>
[Route("ui-api/clientEvents")]
[Authorize]
public class ClientEventsController(ClientEventSender clientEventSender, IUserAccessor userAccessor, IHostApplicationLifetime lifetime) : Controller
{
    [HttpGet("")]
    public async Task Get(CancellationToken requestAborted)
    {
        // The stream ends with the request or when the server stops.
        using var stopping = CancellationTokenSource.CreateLinkedTokenSource(requestAborted, lifetime.ApplicationStopping);
        var cancellationToken = stopping.Token;
        var events = clientEventSender.Subscribe(userAccessor.User.UserId, cancellationToken);
        Response.ContentType = "text/event-stream";
        await Response.Body.FlushAsync(cancellationToken);
        try
        {
            await foreach (var eventName in events.ReadAllAsync(cancellationToken))
            {
                await Response.WriteAsync($"data: {eventName}\n\n", cancellationToken);
                await Response.Body.FlushAsync(cancellationToken);
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
        }
    }
}
