/*
 * Renames user accounts whose usernames collide and resets passwords for one user. Renaming reads
 * every user, keeps one record per name and saves the others under suffixed names, logging each
 * rename. Both reset methods load the single user matching the given type and key, hash the new
 * password, parse the token and cookie secret, and save the result. When no user matches they
 * return null.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.LogOn;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;

// ReSharper disable StringLiteralTypo

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        private async Task RenameDuplicateUsernames(CancellationToken cancellationToken)
        {
            using (Profiler.Task(nameof(UserService) + "." + nameof(RenameDuplicateUsernames)))
            {
                // Names are grouped case-insensitively, so "Bob" and "bob" count as duplicates,
                // and only names held by more than one account are processed.
                foreach (var (duplicateUsername, dupeList) in (await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false))
                         .GroupBy(user => user.Username, StringComparer.OrdinalIgnoreCase)
                         .ToDictionary(g => g.Key, g => g.ToArray())
                         .Where(v => v.Value.Length > 1))
                {
                    // Under Windows authentication, the Windows account found for this name picks
                    // which record keeps the name. Otherwise the first record in the group keeps
                    // it.
                    var windowsUser = _globalAppSettings.GetSnapshot().AuthenticationType() == "Windows" ? _windowsUserFinder.Find(duplicateUsername) : null;
                    // If the Windows user's key matches none of the records, the first record is
                    // kept instead. SingleOrDefault throws if two records share that key.
                    var activeUser = windowsUser != null ?
                        dupeList.SingleOrDefault(user => user.UserKey == windowsUser.UserKey) ?? dupeList[0] :
                        dupeList[0];
                    var index = 0;
                    foreach (var duplicateUser in dupeList.Where(user => user != activeUser))
                    {
                        // Only renamed records advance the index, so three "bob" records with the
                        // first kept become "bob_old" and "bob_old1". The suffix is added to each
                        // record's own casing.
                        var username = duplicateUser.Username + "_old" + (index == 0 ? "" : index.ToString());
                        await _userDatabase.SaveAsync(duplicateUser.Update(username, duplicateUser.DisplayName, duplicateUser.UserKey), cancellationToken).ConfigureAwait(false);
                        ApplicationLog.WriteInfo($"User with id {duplicateUser.UserId} renamed from {duplicateUser.Username} to {username}.");
                        index++;
                    }
                }
            }
        }

        public async Task<ServerUser?> ResetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
        {
            using (Profiler.Task(nameof(UserService) + "." + nameof(ResetPasswordAsync)))
            {
                // A missing field is a caller error and throws, unlike an unknown user or wrong
                // secret, which return null.
                if (string.IsNullOrEmpty(cyveTorUser.PasswordResetSecret) || string.IsNullOrEmpty(cyveTorUser.Password) || string.IsNullOrEmpty(cyveTorUser.Token) || string.IsNullOrEmpty(cyveTorUser.CookieSecret))
                    throw new ArgumentException("ResetPassword arguments are missing.");
                var allServerUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(false);
                // SingleOrDefault throws if the query returns more than one user.
                var serverUser = allServerUsers.SingleOrDefault();
                // A user with no stored reset secret and a secret that doesn't match both return
                // null. The match compares TokenCredentials.Compute of the stored secret with the
                // supplied value.
                if (serverUser?.PasswordResetSecret == null || TokenCredentials.Compute(serverUser.PasswordResetSecret) != cyveTorUser.PasswordResetSecret)
                    return null;
                // Only the hash of the new password is passed on. The token and cookie secret
                // strings are parsed into credential values before the user is updated.
                var passwordHash = _passwordHasher.HashPassword(cyveTorUser.Password);
                var token = TokenCredentials.Parse(cyveTorUser.Token);
                var cookieSecret = TokenCredentials.Parse(cyveTorUser.CookieSecret);
                var updatedUser = serverUser.ResetPassword(passwordHash, token, cookieSecret);
                // The caller gets the user returned by SaveAsync, not the locally updated
                // instance.
                var savedUser = await _userDatabase.SaveAsync(updatedUser, cancellationToken).ConfigureAwait(false);
                return savedUser;
            }
        }

        /// <summary>
        /// Works like ResetPasswordAsync but with no reset-secret check, so any user found by type
        /// and key gets the new credentials.
        /// </summary>
        public async Task<ServerUser?> ResetPasswordHardAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
        {
            using (Profiler.Task(nameof(UserService) + "." + nameof(ResetPasswordHardAsync)))
            {
                if (string.IsNullOrEmpty(cyveTorUser.Password) || string.IsNullOrEmpty(cyveTorUser.Token) || string.IsNullOrEmpty(cyveTorUser.CookieSecret))
                    throw new ArgumentException("ResetPasswordHard arguments are missing.");
                var allServerUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(false);
                var serverUser = allServerUsers.SingleOrDefault();
                if (serverUser == null)
                    return null;
                var passwordHash = _passwordHasher.HashPassword(cyveTorUser.Password);
                var token = TokenCredentials.Parse(cyveTorUser.Token);
                var cookieSecret = TokenCredentials.Parse(cyveTorUser.CookieSecret);
                // Uses the user's ResetPasswordHard rather than ResetPassword, with the same hash
                // and parsed credentials.
                var updatedUser = serverUser.ResetPasswordHard(passwordHash, token, cookieSecret);
                var savedUser = await _userDatabase.SaveAsync(updatedUser, cancellationToken).ConfigureAwait(false);
                return savedUser;
            }
        }
    }
}
