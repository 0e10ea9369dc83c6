using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// The current user context flows with the async calls of a request or a background run; a scope
/// puts the previous context back when disposed.
/// </summary>
public class UserContextScopeFactory : IUserContextScopeFactory, IUserAccessor, IAuthorizationTokenAccessor, ITenantAccessor
{
    private static readonly AsyncLocal<UserContext?> Current = new();

    public IDisposable Create(UserContext userContext)
    {
        var previous = Current.Value;
        Current.Value = userContext;
        return new Scope(() => Current.Value = previous);
    }

    public bool HasValue => Current.Value is not null;

    public ServerUser User => (Current.Value ?? throw new InvalidOperationException("No user context.")).User;

    public AuthorizationToken Token => Current.Value?.Token ?? AuthorizationToken.NotSet;

    public ServerUser Tenant => User;

    private sealed class Scope(Action dispose) : IDisposable
    {
        public void Dispose() => dispose();
    }
}
