namespace Oblatix.CyveTor.Server.Client;

public interface IClientContextScopeFactory
{
    /// <summary>
    /// Sets the client context for the calls that follow until the scope is disposed.
    /// </summary>
    IDisposable Create(ClientContext clientContext);
}
