using System.Reactive.Disposables;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// The current user context flows with the async calls of a request or a background run, its
/// settings scopes with it; a scope puts the previous context back when disposed.
/// </summary>
public class UserContextScopeFactory : IUserContextScopeFactory, IUserAccessor, IAuthorizationTokenAccessor, ITenantAccessor
{
    private static readonly AsyncLocal<UserContext?> Current = new();

    public IDisposable Create(UserContext userContext)
    {
        var (previous, previousScopes) = (Current.Value, SettingsScopes.Current);
        (Current.Value, SettingsScopes.Current) = (userContext, userContext.SettingsScopes);
        return Disposable.Create(() => (Current.Value, SettingsScopes.Current) = (previous, previousScopes));
    }

    public bool HasValue => Current.Value is not null;

    public ServerUser User => (Current.Value ?? throw new InvalidOperationException("No user context.")).User;

    public AuthorizationToken Token => Current.Value?.Token ?? AuthorizationToken.NotSet;

    public ServerUser Tenant => User;
}
