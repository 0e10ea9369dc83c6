using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

public class UserContextFactory(AuthorizationReader authorizationReader)
{
    /// <summary>
    /// The context of the user as if signed in: the roles' token and the user's settings scopes.
    /// </summary>
    public async Task<UserContext> CreateAsync(ServerUser user, CancellationToken cancellationToken)
    {
        var token = await authorizationReader.CreateAuthorizationTokenAsync(AuthorizationUser.Create(user), cancellationToken).ConfigureAwait(false);
        return new UserContext(user, token, SettingsScopes.User(user.UserId));
    }
}
