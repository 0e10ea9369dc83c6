/*
 * Looks up stored users by type and key, records a password reset on one of them, and builds the
 * operations each listed user is allowed relative to the current user. Both lookups query the user
 * database by type and key and expect at most one match. The allowed-operations map depends on the
 * configured authentication type and on one licence-count check made per call.
 */
using Oblatix.CyveTor.Server.LogOn;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Profiling;

namespace Oblatix.CyveTor.Server.Users
{
	public partial class UserService : IUserService
	{
		public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetUserAllowedOperationsAsync(int currentUserId, IEnumerable<ServerUser> users, CancellationToken cancellationToken)
		{
			var authenticationType = _globalAppSettings.GetSnapshot().AuthenticationType();
			// Awaited once per call, so every user in the batch is judged against the same licence
			// result.
			var arePaidTopUsers = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);

			var usersOperationBuilder = new UsersAllowedOperationsBuilder(new UserAllowedOperationsBuilder(authenticationType, currentUserId, arePaidTopUsers));
			// Keyed by UserId; ToDictionary throws if two users in the input share an id.
			return users.ToDictionary(a => a.UserId, usersOperationBuilder.GetAllowedGroupsOperationsForUser);
		}

		public async Task<ServerUser?> ForgetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
		{
			using var _ = Profiler.Task("UserService.ForgetPasswordAsync");
			// Both reset fields must be present; a missing one throws instead of returning null.
			if (string.IsNullOrEmpty(cyveTorUser.PasswordResetSecret) || !cyveTorUser.PasswordResetDate.HasValue)
				throw new ArgumentException("ForgetPassword arguments are missing.");

			var query = UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey);
			var users = await _userDatabase.GetAsync(query, cancellationToken).ConfigureAwait(false);
			// SingleOrDefault gives null when nothing matches and throws if more than one user
			// matches.
			var user = users.SingleOrDefault();

			// A user with a non-empty LockSecret gets no reset, and nothing is saved.
			if (user == null || !string.IsNullOrEmpty(user.LockSecret))
				return null;

			// The secret is parsed as token credentials, and the user returned by ForgetPassword
			// is both saved and returned to the caller.
			var updatedUser = user.ForgetPassword(TokenCredentials.Parse(cyveTorUser.PasswordResetSecret!), cyveTorUser.PasswordResetDate.Value);
			await _userDatabase.SaveAsync(updatedUser, cancellationToken).ConfigureAwait(false);
			return updatedUser;
		}

		public async Task<ServerUser?> GetAsync(IUserSource userSource, CancellationToken cancellationToken)
		{
			using var _ = Profiler.Task("UserService.GetAsync");
			var query = UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey);
			var users = await _userDatabase.GetAsync(query, cancellationToken).ConfigureAwait(false);
			// Same single-match rule as above: null when absent, an exception on duplicates.
			var user = users.SingleOrDefault();
			return user;
		}
	}
}
