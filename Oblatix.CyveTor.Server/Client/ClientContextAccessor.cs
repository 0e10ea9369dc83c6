/*
 * Keeps the request's client context in an async-local slot: Create opens a scope with a value,
 * and Context reads it and throws when unset, so optional readers check HasValue first.
 */
using System;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.Client;

public class ClientContextAccessor : IClientContextScopeFactory, IClientContextAccessor
{
    private readonly AsyncLocalAccessor<ClientContext> _accessor = new(() => null);

    public ClientContext Context => _accessor.Value ?? throw new InvalidOperationException("Client context not set");

    public bool HasValue => _accessor.Value != null;

    public IDisposable Create(ClientContext clientContext)
    {
        return _accessor.CreateScope(clientContext);
    }
}
