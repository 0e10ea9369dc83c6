namespace Oblatix.CyveTor.Server.Security;

public interface IAuthorizationTokenAccessor
{
    /// <summary>
    /// The current user's token; <see cref="AuthorizationToken.NotSet"/> when nobody is signed in.
    /// </summary>
    AuthorizationToken Token { get; }
}
