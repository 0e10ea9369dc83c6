/*
 * Handles the admin user endpoints. Every action first needs the edit-teams right. The per-user
 * actions then go through AssertAllowedAsync, which loads the target user and asks UserService
 * whether the signed-in user may perform that operation on it. Create stores a new user that holds
 * a freshly generated lock secret and mails that same secret out. SetPassword validates the new
 * password before it replaces the old one.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Mailing.UserAccountMail;
using Oblatix.CyveTor.Server.PasswordPolicy;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Users;

/// <summary>
/// The server's own users, for those who edit teams: create one (locked until activated by the link
/// of its activation mail), change
/// its e-mail address, set its password, remove it with everything that refers to it. Each change
/// to a user also needs that operation on the user.
/// </summary>
[Route("ui-api/users")]
[Authorize]
public class UsersController(UserService userService, IUserDatabase userDatabase, TokenGenerator tokenGenerator,
    IAuthorizationTokenAccessor authorizationTokenAccessor, IUserAccessor userAccessor, UserAccountMail userAccountMail,
    PasswordValidator passwordValidator) : Controller
{
    [HttpPost]
    [Route("")]
    public async Task<IActionResult> Create([FromForm] string username, [FromForm] string? displayName, CancellationToken cancellationToken)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditTeams);
        // This one value is both stored with the user and passed to the activation mail, so the
        // two always match.
        var lockSecret = tokenGenerator.Generate();
        var cyveTorUser = new CyveTorUser(username, displayName, lockSecret: lockSecret);
        // As the wizard's add-administrator, an address that has an account, in any capitals, is refused.
        if (!string.IsNullOrEmpty(username) && await userService.GetAsync(cyveTorUser, cancellationToken) != null)
            return BadRequest($"User {username} already exists.");
        // The duplicate check above is skipped for an empty username, which leaves that case to
        // CreateUserAsync. The null-forgiving user! relies on CreateUserAsync returning the
        // created user.
        var user = await userService.CreateUserAsync(cyveTorUser, cancellationToken);
        await userAccountMail.SendActivationMailAsync(user!.UserId, user.Username, lockSecret, cancellationToken);
        // Returns only the id, username and active status; the lock secret is never sent back.
        return Ok(new { user.UserId, user.Username, user.ActiveStatus });
    }

    [HttpPost]
    [Route("{userId:int}/email")]
    public async Task<IActionResult> ChangeEmail(int userId, [FromForm] string email, CancellationToken cancellationToken)
    {
        await AssertAllowedAsync(userId, ServerUserOperation.Edit, cancellationToken);
        await userService.ChangeUserEmailAsync(userId, email, cancellationToken);
        return NoContent();
    }

    [HttpPost]
    [Route("{userId:int}/password")]
    public async Task<IActionResult> SetPassword(int userId, [FromForm] string password, CancellationToken cancellationToken)
    {
        var user = await AssertAllowedAsync(userId, ServerUserOperation.ResetPassword, cancellationToken);
        // The username goes to the validator in its list next to the password. A failed check
        // answers 400 with the validator's message.
        var validation = passwordValidator.Validate(password, [user.Username]);
        if (!validation.Success)
            return BadRequest(validation.Message);
        // The password is set together with a new token and a new cookie secret, each from its own
        // Generate call.
        await userService.ResetPasswordHardAsync(new CyveTorUser(user.Username, password: password, token: tokenGenerator.Generate(), cookieSecret: tokenGenerator.Generate()), cancellationToken);
        return NoContent();
    }

    [HttpDelete]
    [Route("{userId:int}")]
    public async Task<IActionResult> Delete(int userId, CancellationToken cancellationToken)
    {
        await AssertAllowedAsync(userId, ServerUserOperation.Remove, cancellationToken);
        await userService.Delete(userId, cancellationToken);
        return NoContent();
    }

    private async Task<ServerUser> AssertAllowedAsync(int userId, ServerUserOperation operation, CancellationToken cancellationToken)
    {
        // Checks run in a fixed order: the right first, then whether the user exists, then the
        // per-user rule. A caller without edit-teams therefore never learns whether the id exists.
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditTeams);
        var user = await userDatabase.GetUserAsync(userId, cancellationToken) ?? throw new NotFoundException($"User with id {userId} could not be found.");
        // The check pairs the signed-in user's id with the loaded target user. A refusal throws
        // SecurityException rather than returning a result.
        if (!await userService.CheckAllowedOperationsAsync(user, userAccessor.User.UserId, operation, cancellationToken))
            throw new System.Security.SecurityException($"{operation} is not allowed for user {userId}.");
        return user;
    }
}
