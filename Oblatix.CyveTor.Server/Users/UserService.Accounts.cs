/*
 * Manages server-side user accounts: creating CyveTor accounts with a protected lock secret,
 * deactivating users, changing a user's email, and checking whether an operation is allowed on a
 * given user. Every method that changes a user loads it from or writes it to the shared
 * _userDatabase. Account creation and permission checks both call
 * IsUserCountBelowLicenseLimitAsync, so the license state affects their result.
 */
using System.Security.Principal;
using Oblatix.CyveTor.Server.Auth;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
    public async Task<ServerUser?> CreateUserAsync(IUserSource cyveTorUser, CancellationToken cancellationToken)
    {
	    using var profiler = Profiler.Task();

        // The cast throws InvalidCastException if the caller passes an IUserSource that is not a
        // CyveTorUser.
        var user = (CyveTorUser)cyveTorUser;
        if(string.IsNullOrEmpty(user.LockSecret) ||
           string.IsNullOrEmpty(user.Username)  ||
           !user.ValidateEmail())
        {
            throw new ArgumentException("CreateUser arguments are invalid or missing.");
        }

        // Only the protected form of the lock secret reaches the new ServerUser, so the plain
        // secret is never stored.
        var passwordHash = LockSecretProtector.Protect(user.LockSecret);
        var newUser = ServerUser.CreateNew("CyveTor", user.UserKey, user.Username, user.DisplayName, lockSecretHash: passwordHash);

        // When the user count is not below the license limit, the account is still saved, but in
        // archived form rather than as an active user.
        var userLimitReached = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);
        if(!userLimitReached)
        {
            newUser = newUser.Archive();
        }

        return await _userDatabase.SaveAsync(newUser, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ServerUser?> DeactivateUserAsync(ServerUser serverUser, CancellationToken cancellationToken)
    {
        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(serverUser.UserType, serverUser.UserKey), cancellationToken).ConfigureAwait(false);
        // SingleOrDefault throws if the type and key match more than one user; when none match,
        // null is returned to the caller and nothing is saved.
        var user = users.SingleOrDefault();
        if(user == null)
        {
            return null;
        }

        var updatedUser = user.Deactivate();

        return await _userDatabase.SaveAsync(updatedUser, cancellationToken).ConfigureAwait(false);
    }

    public async Task ChangeUserEmailAsync(int userId, string email, CancellationToken cancellationToken)
    {
        using var profiler = Profiler.Task();
        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds([userId]), cancellationToken).ConfigureAwait(false);
        var user = users.SingleOrDefault();
        if(user == null)
        {
            throw new NotFoundException($"User with id {userId} could not be found.");
        }

        // For a CyveTor user, the new email becomes the username, and the user key is re-derived
        // from it. A Windows user keeps its name and key and only gets the email field set. Any
        // other user type is rejected.
        user = user.UserType switch
        {
            "CyveTor" => user.Update(email, user.Name, new CyveTorUser(email).UserKey, null),
            "Windows" => user.Update(user.Username, user.DisplayName, user.UserKey, email),
            _ => throw new UserNotFoundException()
        };

        // Only users that have a password go through the hard reset; the others are saved with
        // just the updated fields.
        if(user.Password != null)
        {
            user = user.ResetPasswordHard(user.Password, _tokenGenerator.Generate().HashSHA256(), _tokenGenerator.Generate().HashSHA256());
        }

        // Saving ignores the caller's token, so once the lookup succeeds, the update is not
        // cancelled partway.
        await _userDatabase.SaveAsync(user, CancellationToken.None).ConfigureAwait(false);
        _logger.LogInformation($"User updated: {user.UserId},{user.UserKey},{user.Username}");
    }

	public async Task<bool> HasUserSpecificOperation(int currentUserId, ServerUser user, ServerUserOperation serverUserOperation, CancellationToken cancellationToken)
	{
		var authenticationType = _globalAppSettings.GetSnapshot().AuthenticationType();
        var hasLicense = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);

		// The allowed operations depend on the authentication type, the acting user's id and the
		// license state, so the same target user can get different answers for different callers.
		var usersOperationBuilder = new UsersAllowedOperationsBuilder(new UserAllowedOperationsBuilder(authenticationType, currentUserId, hasLicense));
		return usersOperationBuilder.GetAllowedOperations(user).Contains(serverUserOperation);
	}
}
