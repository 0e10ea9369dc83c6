namespace Oblatix.CyveTor.Server.Security;

public interface IUserContextScopeFactory
{
    /// <summary>
    /// Makes the context current for the calling flow until the returned scope is disposed.
    /// </summary>
    IDisposable Create(UserContext userContext);
}
