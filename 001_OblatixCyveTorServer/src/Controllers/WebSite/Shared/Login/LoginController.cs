using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Authentication.CyveTor;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Login;

/// <summary>
/// Sign-in and sign-out of the server's own users (authentication type CyveTor).
/// </summary>
[Route("ui-api/login")]
public class LoginController(CyveTorAuthenticationModule cyveTorAuthentication) : Controller
{
    [HttpPost]
    [Route("")]
    public async Task<IActionResult> SignIn([FromForm] string username, [FromForm] string password, CancellationToken cancellationToken)
    {
        var user = await cyveTorAuthentication.SignInAsync(HttpContext, username, password, cancellationToken);
        return user is null ? Unauthorized() : Ok(new { user.UserId, user.Username, user.DisplayName });
    }

    [HttpPost]
    [Route("signOut")]
    public async Task<IActionResult> SignOutUser()
    {
        await HttpContext.SignOutAsync(CyveTorAuthenticationModule.Scheme);
        return NoContent();
    }
}
