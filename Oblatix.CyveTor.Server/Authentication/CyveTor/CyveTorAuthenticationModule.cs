using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Authentication.CyveTor;

/// <summary>
/// Sign-in of the server's own users: e-mail address and password, then a cookie holding the user
/// id and the user's cookie secret. A new cookie secret (e-mail change, password reset) ends the
/// sessions signed in before.
/// </summary>
public class CyveTorAuthenticationModule(IUserService userService, IUserDatabase userDatabase, PasswordHasher passwordHasher)
{
    public const string Scheme = "CyveTor";
    private const string CookieSecretClaim = "CookieSecret";

    /// <summary>
    /// Null, and no cookie, unless the user exists, is activated and active, and the password
    /// matches.
    /// </summary>
    public async Task<ServerUser?> SignInAsync(HttpContext context, string username, string password, CancellationToken cancellationToken)
    {
        var user = await userService.GetAsync(new CyveTorUser(username), cancellationToken).ConfigureAwait(false);
        if (!CanSignIn(user) || !passwordHasher.VerifyPassword(user!.Password!, password)) return null;

        var identity = new ClaimsIdentity([
            new Claim(ClaimTypes.NameIdentifier, user.UserId.ToString()),
            new Claim(ClaimTypes.Name, user.Username),
            new Claim(CookieSecretClaim, user.CookieSecret ?? "")
        ], Scheme);
        await context.SignInAsync(Scheme, new ClaimsPrincipal(identity)).ConfigureAwait(false);
        return user;
    }

    /// <summary>
    /// The signed-in user of a cookie, while the cookie secret is still the user's.
    /// </summary>
    public async Task<ServerUser?> GetUserAsync(ClaimsPrincipal principal, CancellationToken cancellationToken)
    {
        if (!int.TryParse(principal.FindFirstValue(ClaimTypes.NameIdentifier), out var userId)) return null;
        var user = await userDatabase.GetUserAsync(userId, cancellationToken).ConfigureAwait(false);
        return CanSignIn(user) && user!.CookieSecret == principal.FindFirstValue(CookieSecretClaim) ? user : null;
    }

    private static bool CanSignIn(ServerUser? user)
        => user is { UserType: "CyveTor", Deleted: false, LockSecret: null, Password: not null, ActiveStatus: UserActiveStatus.Active };
}
