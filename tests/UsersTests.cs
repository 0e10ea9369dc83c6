/*
 * Tests of user accounts, sign-in, roles and user cleanup, run against a live server. They mix
 * HTTP calls through the shared Client, whose session cookie carries a sign-in from one call to
 * the next, with direct calls on services taken from Get<T>. Each test builds its users either
 * through the CreateActivatedUserAsync and CreateAdministratorAndUserAsync helpers or by saving
 * ServerUser records directly, then checks status codes or the stored state. Order inside a test
 * matters: a sign-in, role change or setting must come before the checks that depend on it. The
 * nested IUserSource gives tests a user of type Windows with a fixed username and fixed details.
 */
using System.Net;
using System.Net.Http.Json;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Security.SecurityTypes;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Server.Users.Filtering;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests;

/// <summary>
/// Users, sign-in and roles on a running server (SQLite, authentication type CyveTor, no licence:
/// one seat).
/// </summary>
public sealed class UsersTests : RunningServerTests
{
    // J22: unsigned requests get 401; an administrator (added as the wizard does) signs in and may
    // do what its roles grant, but not remove itself (403).
    [Fact]
    public async Task AdministratorSignsInAndGetsTheOperationsOfItsRoles()
    {
        // No user exists and nobody has signed in yet, so the answer is 401 (not signed in) rather
        // than 403 (not allowed).
        Assert.Equal(HttpStatusCode.Unauthorized, (await Client.GetAsync("/ui-api/screenshotsSettings")).StatusCode);
        // The third argument is the update flag: false here, and true further down, where it
        // updates an existing user.
        Assert.Equal(AddAdministratorResult.Created, await Get<ISecurityService>().AddAdministratorAsync("admin@example.com", Password, false, false, CancellationToken.None));

        Assert.Equal(HttpStatusCode.Unauthorized, (await SignInAsync("admin@example.com", "wrong-password")).StatusCode);
        // The stored username is lower case and the sign-in uses other capitals, so this passing
        // shows that usernames are compared without regard to case.
        Assert.Equal(HttpStatusCode.OK, (await SignInAsync("Admin@Example.com", Password)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Client.GetAsync("/ui-api/screenshotsSettings")).StatusCode);
        // The administrator is the only user, expected at id 1, so this is an attempt to remove
        // itself. The answer is 403, not 404.
        Assert.Equal(HttpStatusCode.Forbidden, (await Client.DeleteAsync("/ui-api/users/1")).StatusCode);

        // Signing out ends the cookie session, so the same request that just gave 200 gives 401
        // again.
        await Client.PostAsync("/ui-api/login/signOut", null);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Client.GetAsync("/ui-api/screenshotsSettings")).StatusCode);
    }

    // J22/J31: a user without roles signs in but is refused what only roles grant; a member of
    // NoUiPermissions holds nothing, whatever else it holds, and is refused UI requests too.
    [Fact]
    public async Task UserWithoutRolesIsRefusedTheirOperations()
    {
        var user = await CreateActivatedUserAsync("user@example.com");
        Assert.Equal(HttpStatusCode.OK, (await SignInAsync("user@example.com", Password)).StatusCode);
        // The user is signed in, so a missing role gives 403 here, not 401.
        Assert.Equal(HttpStatusCode.Forbidden, (await Client.GetAsync("/ui-api/screenshotsSettings")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await PostAsync("/ui-api/users", "username", "other@example.com")).StatusCode);

        var roles = Get<ServerRoleDatabase>();
        await roles.AddMembersAsync(new ResourceRoleKey(ResourceKey.Server, ServerRole.Administrator.ServerRoleId), CancellationToken.None, user.UserId);
        // Administrator would grant the settings page, but adding NoUiPermissions as well must
        // override it. Both role additions are needed to show that.
        await roles.AddMembersAsync(new ResourceRoleKey(ResourceKey.Server, ServerRole.NoUiPermissions.ServerRoleId), CancellationToken.None, user.UserId);
        Assert.Equal(HttpStatusCode.Forbidden, (await Client.GetAsync("/ui-api/screenshotsSettings")).StatusCode);
        // A roleless user may use favourite links (see UiRequestsTests), so this 403 comes from
        // NoUiPermissions alone.
        Assert.Equal(HttpStatusCode.Forbidden, (await Client.PostAsJsonAsync("/ui-api/requests/AddOrRemoveFavoriteLinkRequest", new { url = "/x", add = true, type = "Page" })).StatusCode);
    }

    // J7/J22: the administrator rules of the security service: a username must be an e-mail
    // address, a password long enough and without the username; an existing user stays as it is
    // unless updating is asked for, which sets the password and activates it.
    [Fact]
    public async Task AddAdministratorRefusesBadInputAndUpdatesOnlyWhenAsked()
    {
        var security = Get<ISecurityService>();
        // "admin" is not an e-mail address, so the username check fails before the password is
        // looked at.
        Assert.Equal(AddAdministratorResult.InvalidUsername, await security.AddAdministratorAsync("admin", Password, false, false, CancellationToken.None));
        // The password contains the username, which breaks the password rule.
        Assert.Equal(AddAdministratorResult.InvalidPassword, await security.AddAdministratorAsync("admin@example.com", "admin@example.com1", false, false, CancellationToken.None));
        // Neither failed call may have left a user behind.
        Assert.Empty(await Get<IUserDatabase>().GetAllUsersAsync(CancellationToken.None));

        // The user is created with only a lock secret, so it is locked and has no password. The
        // sign-in at the next step fails because of this.
        await Get<UserService>().CreateUserAsync(new CyveTorUser("admin@example.com", lockSecret: "lock"), CancellationToken.None);
        // With the update flag false, an existing username gives AlreadyExists and the stored
        // account stays as it was.
        Assert.Equal(AddAdministratorResult.AlreadyExists, await security.AddAdministratorAsync("admin@example.com", Password, false, false, CancellationToken.None));
        Assert.Equal(HttpStatusCode.Unauthorized, (await SignInAsync("admin@example.com", Password)).StatusCode);

        // With the update flag true, the existing user gets the password, is activated and
        // receives the administrator role; the result is still reported as Created.
        Assert.Equal(AddAdministratorResult.Created, await security.AddAdministratorAsync("admin@example.com", Password, true, false, CancellationToken.None));
        Assert.Equal(HttpStatusCode.OK, (await SignInAsync("admin@example.com", Password)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Client.GetAsync("/ui-api/screenshotsSettings")).StatusCode);
    }

    // J18: without a licence the server has one seat: users beyond it are saved archived, they
    // cannot sign in and may not be activated; archiving frees the seat.
    [Fact]
    public async Task UsersPastTheSeatLimitAreArchived()
    {
        var userService = Get<UserService>();
        var first = await CreateActivatedUserAsync("first@example.com");
        var second = await CreateActivatedUserAsync("second@example.com");
        // A user reached through GetOrCreateUserAsync counts against the seat limit in the same
        // way as a created one.
        var windowsUser = (await userService.GetOrCreateUserAsync(new TestWindowsUser("S-1-5-21-1"), CancellationToken.None)).ServerUser;

        Assert.Equal(UserActiveStatus.Active, first.ActiveStatus);
        Assert.Equal(UserActiveStatus.Archived, second.ActiveStatus);
        Assert.Equal(UserActiveStatus.Archived, windowsUser.ActiveStatus);
        Assert.Equal(HttpStatusCode.Unauthorized, (await SignInAsync("second@example.com", Password)).StatusCode);
        // The second argument is the acting user. While first holds the only seat, activating
        // second would exceed the limit, so Activate is left out.
        Assert.DoesNotContain(ServerUserOperation.Activate, await userService.GetAllowedOperationsAsync(second, first.UserId));

        // Archiving first frees its seat, so the count drops below the limit and Activate is
        // offered again.
        await Get<IUserDatabase>().SaveAsync(first.Archive(), CancellationToken.None);
        Assert.True(await userService.IsUserCountBelowLicenseLimitAsync());
        Assert.Contains(ServerUserOperation.Activate, await userService.GetAllowedOperationsAsync(second, first.UserId));
    }

    // The allowed operations on users: nobody removes themselves; password and mail only for the
    // server's own users under CyveTor sign-in.
    [Fact]
    public async Task AllowedOperationsFollowTheUserAndTheSignInType()
    {
        var userService = Get<UserService>();
        var user = await CreateActivatedUserAsync("user@example.com");
        var windowsUser = (await userService.GetOrCreateUserAsync(new TestWindowsUser("S-1-5-21-1"), CancellationToken.None)).ServerUser;

        // The list overload returns a map from each target user's id to the operations the acting
        // user may perform on it.
        var operations = await userService.GetAllowedOperationsAsync([user, windowsUser], user.UserId);
        Assert.DoesNotContain(ServerUserOperation.Remove, operations[user.UserId]);
        // ResetPassword is offered because this is a CyveTor user under CyveTor sign-in. The
        // Windows user below is not offered it.
        Assert.Contains(ServerUserOperation.ResetPassword, operations[user.UserId]);
        Assert.Contains(ServerUserOperation.Remove, operations[windowsUser.UserId]);
        Assert.DoesNotContain(ServerUserOperation.ResetPassword, operations[windowsUser.UserId]);
        // SetPrimaryTeam does not depend on the user type, so it is allowed on the Windows user
        // too.
        Assert.True(await userService.CheckAllowedOperationsAsync(windowsUser, user.UserId, ServerUserOperation.SetPrimaryTeam));
    }

    // J23/J24 (the user side): the secrets are stored in one encoding, so a created user unlocks
    // with its lock secret only, a locked one again after a new lock, and a forgotten password is
    // reset with its reset secret only.
    [Fact]
    public async Task LockResetAndUnlockSecretsMatch()
    {
        var userService = Get<UserService>();
        await userService.CreateUserAsync(new CyveTorUser("user@example.com", lockSecret: "lock"), CancellationToken.None);
        // Unlocking needs the lock secret stored at creation. A different secret gives null, and
        // the password, token and cookie secret are not enough on their own.
        Assert.Null(await userService.UnlockUserAsync(new CyveTorUser("user@example.com", password: Password, token: "t", cookieSecret: "c", lockSecret: "other"), CancellationToken.None));
        Assert.NotNull(await userService.UnlockUserAsync(new CyveTorUser("user@example.com", password: Password, token: "t", cookieSecret: "c", lockSecret: "lock"), CancellationToken.None));

        // Locking again replaces the stored lock secret with "lock2". Only that new value unlocks
        // the user, and sign-in is refused until then.
        await userService.LockUserAsync(new CyveTorUser("user@example.com", lockSecret: "lock2"), CancellationToken.None);
        Assert.Equal(HttpStatusCode.Unauthorized, (await SignInAsync("user@example.com", Password)).StatusCode);
        Assert.NotNull(await userService.UnlockUserAsync(new CyveTorUser("user@example.com", password: Password, token: "t", cookieSecret: "c", lockSecret: "lock2"), CancellationToken.None));

        // The reset date is set to now, so the secret is well inside the one-day window that the
        // sweep test relies on.
        await userService.ForgetPasswordAsync(new CyveTorUser("user@example.com", passwordResetSecret: "reset") { PasswordResetDate = DateTime.UtcNow }, CancellationToken.None);
        Assert.Null(await userService.ResetPasswordAsync(new CyveTorUser("user@example.com", password: "New-passw0rd", token: "t", cookieSecret: "c", passwordResetSecret: "wrong"), CancellationToken.None));
        Assert.NotNull(await userService.ResetPasswordAsync(new CyveTorUser("user@example.com", password: "New-passw0rd", token: "t", cookieSecret: "c", passwordResetSecret: "reset"), CancellationToken.None));
        // The new password from the reset is the one that now signs in.
        Assert.Equal(HttpStatusCode.OK, (await SignInAsync("user@example.com", "New-passw0rd")).StatusCode);
    }

    // J25: a changed e-mail address becomes the username and ends the sessions of the old one.
    [Fact]
    public async Task ChangedEmailIsTheNewSignIn()
    {
        var user = await CreateActivatedUserAsync("old@example.com");
        Assert.Equal(HttpStatusCode.OK, (await SignInAsync("old@example.com", Password)).StatusCode);

        await Get<UserService>().ChangeUserEmailAsync(user.UserId, "new@example.com", CancellationToken.None);

        // The client was signed in as the old address. Its session ends with the change, so a
        // request that needs sign-in gets 401 without a sign-out.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Client.GetAsync("/ui-api/screenshotsSettings")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await SignInAsync("old@example.com", Password)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await SignInAsync("new@example.com", Password)).StatusCode);
    }

    // J22/J25: an administrator may not make a second account for an address in other capitals, nor
    // set a password that breaks the password rule; an e-mail in capitals signs in as any other.
    [Fact]
    public async Task AdministratorsUserChangesKeepTheUserRules()
    {
        // The helper returns the administrator and a user with the password Password. Only the
        // administrator signs in here.
        var (_, user) = await CreateAdministratorAndUserAsync();
        Assert.Equal(HttpStatusCode.OK, (await SignInAsync("admin@example.com", Password)).StatusCode);

        Assert.Equal(HttpStatusCode.BadRequest, (await PostAsync("/ui-api/users", "username", "User@Example.com")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await PostAsync($"/ui-api/users/{user.UserId}/password", "password", "abc")).StatusCode);
        // An empty password is refused just as a short one is, so it cannot be used to clear a
        // password.
        Assert.Equal(HttpStatusCode.BadRequest, (await PostAsync($"/ui-api/users/{user.UserId}/password", "password", "")).StatusCode);

        // A mixed-case address is accepted, and the next line signs in with exactly that spelling.
        Assert.Equal(HttpStatusCode.NoContent, (await PostAsync($"/ui-api/users/{user.UserId}/email", "email", "Eve.Lind@Example.org")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await SignInAsync("Eve.Lind@Example.org", Password)).StatusCode);
    }

    // J27: an administrator removes a user with what refers to it: roles, team membership, leaves,
    // notifications, timelines, personal settings.
    [Fact]
    public async Task RemovedUserLeavesNoReferences()
    {
        var (admin, user) = await CreateAdministratorAndUserAsync();

        var documents = Get<DocumentDatabase>();
        await Get<ServerRoleDatabase>().AddMembersAsync(new ResourceRoleKey(ResourceKey.Server, ServerRole.ContentEditor.ServerRoleId), CancellationToken.None, user.UserId);
        var team = await Get<TeamDatabase>().SaveAsync(new Team { Name = "Team", Members = [new(admin.UserId), new(user.UserId)] }, CancellationToken.None);
        // The default arguments leave the day fraction and any remaining fields at their zero
        // values. The leave only has to belong to the user.
        await Get<LeaveDatabase>().SaveAsync(Leave.CreateNew(user.UserId, 1, new DateOnly(2026, 1, 5), new DateOnly(2026, 1, 6), default, default, null), CancellationToken.None);
        await Get<NotificationService>().CreateAsync(new CreateNotification(user.UserId, null, NotificationType.Info, null, "leave.createdNotification", null), CancellationToken.None);
        // The timeline is written straight into the Timelines document collection with the user as
        // its owner, without any upload.
        await documents.SaveAsync("Timelines", "timeline1", new Oblatix.CyveTor.Shared.Timelines.Timeline("timeline1", user.UserId), CancellationToken.None);
        // The personal setting lives in the user's own settings scope. CommitAsync must run before
        // the updater is disposed, or nothing is saved.
        using (var updater = await Get<GlobalAppSettings>().GetUpdaterAsync(SettingsScopes.User(user.UserId)))
        {
            updater.Update("general.theme", "Dark");
            await updater.CommitAsync();
        }

        Assert.Equal(HttpStatusCode.OK, (await SignInAsync("admin@example.com", Password)).StatusCode);
        // Removal answers 204. Every check below reads the stores directly to confirm that each
        // kind of reference is gone.
        Assert.Equal(HttpStatusCode.NoContent, (await Client.DeleteAsync($"/ui-api/users/{user.UserId}")).StatusCode);

        Assert.Null(await Get<IUserDatabase>().GetUserAsync(user.UserId, CancellationToken.None));
        // GetAllAsync maps each role key to its member ids. Flattening them shows the user holds
        // no role anywhere.
        Assert.DoesNotContain(user.UserId, (await Get<ServerRoleDatabase>().GetAllAsync(CancellationToken.None)).SelectMany(a => a.Value));
        // The team itself stays and keeps only the administrator as a member.
        Assert.Equal([new TeamMember(admin.UserId)], (await Get<TeamDatabase>().GetAllAsync(CancellationToken.None)).Single(a => a.TeamId == team.TeamId).Members);
        // The only leave belonged to the removed user, so the whole leave store must now be empty.
        Assert.Empty(await Get<LeaveDatabase>().GetAllAsync(CancellationToken.None));
        foreach (var collection in new[] { "Notifications", "Timelines" })
            Assert.Empty(await documents.GetMetadataAsync(collection, DocumentQuery.All, CancellationToken.None).ToArrayAsync());
        // Other settings documents may remain; only the one with the id User/{userId} must be
        // gone.
        Assert.DoesNotContain(await documents.GetMetadataAsync("Settings", DocumentQuery.All, CancellationToken.None).ToArrayAsync(), a => a.Id == $"User/{user.UserId}");
    }

    // J27: the sweeps remove what still refers to users marked as deleted, and reset secrets older
    // than a day, keeping newer ones.
    [Fact]
    public async Task SweepsRemoveDeletedUsersAndExpiredResets()
    {
        var userService = Get<UserService>();
        var users = Get<IUserDatabase>();
        var deleted = await CreateActivatedUserAsync("deleted@example.com");
        // Delete marks the user as deleted. The record stays in the store until the sweep removes
        // it.
        await users.SaveAsync(deleted.Delete(), CancellationToken.None);
        // This reset secret is two days old, past the one-day limit. The next user's secret is one
        // hour old and is kept.
        var expired = await users.SaveAsync(ServerUser.CreateNew("CyveTor", "expired@example.com", "expired@example.com", "Expired").ForgetPassword("r", DateTime.UtcNow.AddDays(-2)), CancellationToken.None);
        var recent = await users.SaveAsync(ServerUser.CreateNew("CyveTor", "recent@example.com", "recent@example.com", "Recent").ForgetPassword("r", DateTime.UtcNow.AddHours(-1)), CancellationToken.None);

        await userService.RemoveAllDeletedUserReferences(CancellationToken.None);
        await userService.RemoveAllExpiredPasswordResetsAsync(CancellationToken.None);

        // IncludeMarkedAsDeleted is needed, because without it the query would leave out marked
        // users anyway and an empty result would prove nothing.
        Assert.Empty(await users.GetAsync(UserDatabaseQuery.All.WithUserId(deleted.UserId) with { IncludeMarkedAsDeleted = true }, CancellationToken.None));
        Assert.Null((await users.GetUserAsync(expired.UserId, CancellationToken.None))!.PasswordResetSecret);
        Assert.Equal("r", (await users.GetUserAsync(recent.UserId, CancellationToken.None))!.PasswordResetSecret);
    }

    // J30: who sees whom: with ViewUsers everyone, with a team role oneself and that team's
    // members, under multitenancy only oneself.
    [Fact]
    public async Task VisibleUsersFollowRolesTeamsAndTenancy()
    {
        var users = Get<IUserDatabase>();
        var editor = await users.SaveAsync(ServerUser.CreateNew("CyveTor", "editor@example.com", "editor@example.com", "Editor"), CancellationToken.None);
        var member = await users.SaveAsync(ServerUser.CreateNew("CyveTor", "member@example.com", "member@example.com", "Member"), CancellationToken.None);
        var other = await users.SaveAsync(ServerUser.CreateNew("CyveTor", "other@example.com", "other@example.com", "Other"), CancellationToken.None);
        var team = await Get<TeamDatabase>().SaveAsync(new Team { Name = "Team", Members = [new(member.UserId)] }, CancellationToken.None);
        var roles = Get<ServerRoleDatabase>();
        // ContentEditor is given on the team's resource key, not on the server. This limits the
        // editor's view to that team's members plus itself.
        await roles.AddMembersAsync(new ResourceRoleKey(new ResourceKey(ResourceKey.TeamType, team.TeamId.ToString()), ServerRole.ContentEditor.ServerRoleId), CancellationToken.None, editor.UserId);
        var checker = Get<VisibleUsersChecker>();

        async Task<int[]> VisibleToAsync(ServerUser user)
        {
            // The checker reads the ambient current user. The scope sets the editor for this
            // query, and disposing the scope restores the previous context.
            using (Get<IUserContextScopeFactory>().Create(await Get<UserContextFactory>().CreateAsync(user, CancellationToken.None)))
                return (await checker.GetAllUsersVisibleToCurrentUserAsync()).Select(a => a.UserId).Order().ToArray();
        }

        Assert.Equal([editor.UserId, member.UserId], await VisibleToAsync(editor));
        await roles.AddMembersAsync(new ResourceRoleKey(ResourceKey.Server, ServerRole.ContentEditor.ServerRoleId), CancellationToken.None, editor.UserId);
        // The same role given on the server widens the view to every user, other included.
        Assert.Equal([editor.UserId, member.UserId, other.UserId], await VisibleToAsync(editor));

        // Multitenancy narrows the view to the user itself, even though the server-wide role is
        // still held.
        await UpdateSettingsAsync(updater => updater.Update("multitenancy.enabled", true));
        Assert.Equal([editor.UserId], await VisibleToAsync(editor));
    }

    /// <summary>
    /// The security id becomes the UserKey. The username and the details (display name and e-mail)
    /// are fixed, so each test creates one Windows user from it.
    /// </summary>
    private sealed class TestWindowsUser(string securityId) : IUserSource
    {
        public string UserType => "Windows";
        public string UserKey => securityId;
        public string Username => "DOMAIN\\user";
        public Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
            => Task.FromResult<UserDetails?>(new UserDetails("User", "user@example.com"));
    }
}
