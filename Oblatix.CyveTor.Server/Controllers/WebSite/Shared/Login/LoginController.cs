using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Authentication.CyveTor;
using Oblatix.CyveTor.Server.Mailing.UserAccountMail;
using Oblatix.CyveTor.Server.PasswordPolicy;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Users.Authentication;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Login;

/// <summary>
/// Sign-in and sign-out of the server's own users (authentication type CyveTor), and setting a
/// password through the link of an activation or password-reset mail.
/// </summary>
[Route("ui-api/login")]
public class LoginController(CyveTorAuthenticationModule cyveTorAuthentication, UserService userService, TokenGenerator tokenGenerator,
    PasswordValidator passwordValidator, UserAccountMail userAccountMail, TimeProvider timeProvider) : Controller
{
    [HttpPost]
    [Route("")]
    public async Task<IActionResult> SignIn([FromForm] string username, [FromForm] string password, CancellationToken cancellationToken)
    {
        var user = await cyveTorAuthentication.SignInAsync(HttpContext, username, password, cancellationToken);
        return user is null ? Unauthorized() : Ok(new { user.UserId, user.Username, user.DisplayName });
    }

    /// <summary>
    /// Mails the user a link to set a new password (a user not yet activated gets its activation
    /// secret again); the answer is the same whether the user exists or not.
    /// </summary>
    [HttpPost]
    [Route("forgotPassword")]
    public async Task<IActionResult> ForgotPassword([FromForm] string username, CancellationToken cancellationToken)
    {
        var secret = tokenGenerator.Generate();
        var resetUser = new CyveTorUser(username, passwordResetSecret: secret) { PasswordResetDate = timeProvider.GetUtcNow().UtcDateTime };
        if (await userService.ForgetPasswordAsync(resetUser, cancellationToken) is { } user)
            await userAccountMail.SendPasswordResetMailForForgottenPasswordAsync(user.Username, secret, cancellationToken);
        else if (await userService.GetAsync(resetUser, cancellationToken) is { LockSecret: { } lockSecret } lockedUser)
            await userAccountMail.SendPasswordResetMailForLockedUserAsync(lockedUser.UserId, lockedUser.Username, SecretEncoding.Decode(lockSecret), cancellationToken);
        return NoContent();
    }

    /// <summary>
    /// The link of an activation or password-reset mail: with the secret it carries, sets the
    /// user's password, which activates a new user.
    /// </summary>
    [HttpPost]
    [Route("setPassword")]
    public async Task<IActionResult> SetPassword([FromQuery] string secret, [FromForm] string username, [FromForm] string password, CancellationToken cancellationToken)
    {
        var validation = passwordValidator.Validate(password, [username]);
        if (!validation.Success)
            return BadRequest(validation.Message);
        var user = new CyveTorUser(username, password: password, token: tokenGenerator.Generate(), cookieSecret: tokenGenerator.Generate(),
            lockSecret: secret, passwordResetSecret: secret);
        var saved = await userService.UnlockUserAsync(user, cancellationToken) ?? await userService.ResetPasswordAsync(user, cancellationToken);
        return saved == null ? BadRequest() : NoContent();
    }

    [HttpPost]
    [Route("signOut")]
    public async Task<IActionResult> SignOutUser()
    {
        await HttpContext.SignOutAsync(CyveTorAuthenticationModule.Scheme);
        return NoContent();
    }
}
