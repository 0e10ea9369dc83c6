/*
 * Loads a user from the user database, applies one change and saves the result. Each public method
 * wraps its work in a named Profiler.Task scope. The single-user methods look the user up with
 * SingleOrDefault, so a query matching more than one row throws rather than picking one. The name
 * refresh hands each user to UpdateNameFromActiveDirectoryAsync.
 */
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Users.Authentication;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task SetMailErrorAsync(int userId, string? mailError, CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserService.SetMailErrorAsync"))
            {
                // The query is built from a one-element id collection, so at most the requested
                // user can come back.
                var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds([userId]), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
                if (user == null)
                {
                    throw new ArgumentException($"User with id {userId} could not be found.");
                }
                // Only users of type "CyveTor" that still carry a non-empty lock secret accept a
                // mail error; everything else is rejected before any write.
                if (user.UserType != "CyveTor")
                {
                    throw new InvalidOperationException("Invalid user type");
                }
                if (string.IsNullOrEmpty(user.LockSecret))
                {
                    throw new InvalidOperationException("Invalid user active status.");
                }
                // SetMailError returns a user value that is reassigned, and that returned value is
                // what gets saved.
                user = user.SetMailError(mailError);
                await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<ServerUser?> SetPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken = default)
        {
            using (Profiler.Task("UserService.SetPrimaryTeamAsync"))
            {
                var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserId(userId), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
                // Unlike SetMailErrorAsync, a missing user yields null here instead of an
                // exception, and nothing is saved.
                if (user == null)
                {
                    return null;
                }
                user = user.SetPrimaryTeamId(primaryTeamId);
                return await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<ServerUser?> UnlockUserAsync(IUserSource user, CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserService.UnlockUserAsync"))
            {
                // The direct cast throws InvalidCastException when the source is not a
                // CyveTorUser.
                var cyveTorUser = (CyveTorUser)user;
                if (string.IsNullOrEmpty(cyveTorUser.LockSecret) || string.IsNullOrEmpty(cyveTorUser.Password) || string.IsNullOrEmpty(cyveTorUser.Token) || string.IsNullOrEmpty(cyveTorUser.CookieSecret))
                {
                    throw new ArgumentException("UnlockUser arguments are missing.");
                }
                // The lookup uses CancellationToken.None, so only the final save observes the
                // caller's token.
                var localUser = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), CancellationToken.None).ConfigureAwait(false)).SingleOrDefault();
                // The stored lock secret is decoded before comparing it with the supplied plain
                // value; no match, a missing user or no stored secret all return null.
                if (localUser == null || localUser.LockSecret == null || SecretEncoding.Decode(localUser.LockSecret!) != cyveTorUser.LockSecret)
                {
                    return null;
                }
                // The password is hashed while the token and cookie secret are encoded, so only
                // these transformed values reach the stored user.
                var passwordHash = _passwordHasher.HashPassword(cyveTorUser.Password);
                var cookieSecret = SecretEncoding.Encode(cyveTorUser.CookieSecret!);
                var token = SecretEncoding.Encode(cyveTorUser.Token!);
                var unlockedUser = localUser.Unlock(passwordHash, token, cookieSecret);
                return await _userDatabase.SaveAsync(unlockedUser, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task UpdateNamesFromActiveDirectory(IEnumerable<ServerUser> users, CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserService.UpdateNamesFromActiveDirectory"))
            {
                // Users are updated one at a time in order; an exception stops the loop and leaves
                // the remaining users unchanged, and an empty sequence does nothing.
                foreach (var user in users)
                {
                    await UpdateNameFromActiveDirectoryAsync(user, cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }
}
