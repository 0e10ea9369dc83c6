/*
 * Middleware that reads the Client-Time header, parses it as a round-trip ISO 8601 time, and opens
 * a client context scope around the rest of the pipeline. Without a parsable header no scope is
 * opened, so downstream code sees HasValue as false.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Client;

public class ClientContextMiddleware
{
    private readonly RequestDelegate _next;
    private readonly ILogger<ClientContextMiddleware> _logger;

    public ClientContextMiddleware(RequestDelegate next, ILogger<ClientContextMiddleware> logger)
    {
        _next = next;
        _logger = logger;
    }

    public async Task Invoke(HttpContext context, IClientContextScopeFactory clientContextScopeFactory)
    {
        string clientTimeHeader = context.Request.Headers["Client-Time"];

        IDisposable scopeRef;

        if (DateTimeOffset.TryParseExact(clientTimeHeader, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var time))
        {
            scopeRef = clientContextScopeFactory.Create(new ClientContext(time));
        }
        else
        {
            // A missing header reads as null and is not logged; only a header that is present but
            // unparsable logs a warning.
            if (clientTimeHeader != null)
            {
                _logger.LogWarning("Could not parse Client-Time header: " + clientTimeHeader);
            }

            scopeRef = null;
        }
        
        using (scopeRef)
        {
            await _next.Invoke(context);
        }
    }
}
