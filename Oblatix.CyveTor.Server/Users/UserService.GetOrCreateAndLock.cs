/*
 * Maps external user sources to stored server users, creating missing accounts and locking
 * existing ones. Each lookup-or-create runs under a keyed lock for the user's type and key. It
 * reads the database, then either saves a new user or saves a changed username. A new user is
 * archived when the count of non-archived users has already reached the license limit. The batch
 * method calls the single method one source at a time, and locking stores a protected lock secret
 * on a user that already exists.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Profiling;
using System.Linq;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource, CancellationToken cancellationToken)
        {
            using var profiler = Profiler.Task("UserService.GetOrCreateUserAsync");
            // The lock key is the formatted type and key, so two calls for the same user cannot
            // both find it missing and insert it twice; the lock is held until the method returns.
            using var _ = await _getOrCreateUserLock.LockAsync(UserTypeAndKey.Format(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false);

            // SingleOrDefault throws if more than one stored user matches the type and key.
            var serverUser = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
            if (serverUser == null)
            {
                // CyveTor users are never created here; a missing one is an error rather than a
                // new account.
                if (userSource.GetType() == typeof(CyveTorUser)) throw new UserNotFoundException();

                using (var _createUser = Profiler.Task("CreateUser"))
                {
                    // If details come back null, the name falls back to an empty string and the
                    // email to null.
                    UserDetails details = await userSource.GetUserDetailsAsync(TimeSpan.FromSeconds(10), cancellationToken);
                    serverUser = ServerUser.CreateNew(
                        userSource.UserType,
                        userSource.UserKey,
                        userSource.Username ?? "",
                        details?.Name ?? "",
                        details?.Email,
                        null, null, null, null, 0, null);

                    // The count is taken before the save, so the new user is not included; with a
                    // limit of 5 and 5 active users the check gives false and the new user is
                    // stored archived.
                    var isBelowLicenseLimit = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);
                    if (!isBelowLicenseLimit) serverUser = serverUser.Archive();

                    serverUser = await _userDatabase.SaveAsync(serverUser, cancellationToken).ConfigureAwait(false);
                }
                // False marks a newly created user; the true at the end marks one that already
                // existed.
                return new GetOrCreateUserResult(serverUser, false);
            }

            // If user already exists but with different name update corresponding field:
            if (serverUser.Username != (userSource.Username ?? ""))
            {
                // Only the username changes; name and key are passed back as stored.
                serverUser = await _userDatabase.SaveAsync(serverUser.Update(userSource.Username ?? "", serverUser.Name, serverUser.UserKey), cancellationToken).ConfigureAwait(false);
            }

            return new GetOrCreateUserResult(serverUser, true);
        }

        public async Task<ServerUser[]> GetOrCreateUsersAsync(IEnumerable<IUserSource> userSources, CancellationToken cancellationToken)
        {
            using var profiler = Profiler.Task("UserService.GetOrCreateUsersAsync");
            var serverUsers = new List<ServerUser>();

            // Each source is awaited in turn, so the results keep the input order.
            foreach (var userSource in userSources)
            {
                GetOrCreateUserResult createUserResult = await GetOrCreateUserAsync(userSource, cancellationToken).ConfigureAwait(false);
                serverUsers.Add(createUserResult.ServerUser);
            }

            return serverUsers.ToArray();
        }

        public async Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken = default)
        {
            var licenseInfo = _licenseReader.GetLicenseInfo();
            var users = await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = false }, cancellationToken).ConfigureAwait(false);
            var createdUserCount = users.Length;
            // With no license info the limit is 1, so only the first non-archived user counts as
            // below the limit.
            var userLimit = licenseInfo?.Details.MaxUsers ?? 1;

            return createdUserCount < userLimit;
        }

        public async Task<ServerUser?> LockUserAsync(IUserSource user, CancellationToken cancellationToken)
        {
            using var profiler = Profiler.Task("UserService.LockUserAsync");
            // The cast throws if the source is not a CyveTorUser.
            var cyveTorUser = (CyveTorUser)user;

            if (string.IsNullOrEmpty(cyveTorUser.LockSecret)) throw new ArgumentException("LockUser arguments are missing.");

            var serverUser = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
            // An unknown user yields null here rather than an exception.
            if (serverUser == null) return null;

            var lockedUser = serverUser.Lock(LockSecretProtector.Protect(cyveTorUser.LockSecret));
            return await _userDatabase.SaveAsync(lockedUser, cancellationToken).ConfigureAwait(false);
        }
    }
}
