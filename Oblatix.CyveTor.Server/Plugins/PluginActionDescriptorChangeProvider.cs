/*
 * Signals MVC to rebuild its action list. Each GetChangeToken call disposes the previous source
 * and hands out a token from a fresh one. NotifyChanged cancels the current source, so the token
 * handed out last fires.
 */
using Microsoft.AspNetCore.Mvc.Infrastructure;
using System.Threading;

namespace Oblatix.CyveTor.Server.Plugins;

public class PluginActionDescriptorChangeProvider : IActionDescriptorChangeProvider
{
    private CancellationTokenSource _tokenSource = new CancellationTokenSource();

    public void NotifyChanged()
    {
        _tokenSource.Cancel();
    }

    public Microsoft.Extensions.Primitives.IChangeToken GetChangeToken()
    {
        _tokenSource?.Dispose();

        _tokenSource = new CancellationTokenSource();

        return new Microsoft.Extensions.Primitives.CancellationChangeToken(_tokenSource.Token);
    }
}
