/*
 * Runs two daily maintenance sweeps on the user service, each inside a profiler scope and each
 * taking the cancellation token. The first loads every user, including those marked deleted, and
 * clears references for each deleted one. The second finds users with password reset data that is
 * stale or has no date, and saves a cleared copy of each.
 */
using Oblatix.CyveTor.Server.Client;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Extensions.Logging;
using System.Security.Principal;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task RemoveAllDeletedUserReferences(CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserService.RemoveAllDeletedUserReferences"))
            {
                // The `with` copy turns on IncludeMarkedAsDeleted so that deleted users are
                // returned at all.
                ServerUser[] users = (await _userDatabase.GetAsync(UserDatabaseQuery.All with
                {
                    IncludeMarkedAsDeleted = true
                }, cancellationToken).ConfigureAwait(false));

                foreach (ServerUser user in users.Where(a => a.Deleted))
                {
                    // Users are handled one after another; an exception stops the rest.
                    await RemoveAllUserReferencesAsync(user, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserService.RemoveAllExpiredPasswordResetsAsync"))
            {
                ServerUser[] users = await _userDatabase.GetAsync(UserDatabaseQuery.All, cancellationToken).ConfigureAwait(false);

                ServerUser[] expiredResets = users.Where(a =>
                {
                    if (a.PasswordResetSecret != null)
                    {
                        if (a.PasswordResetDate.HasValue)
                        {
                            // Example: a reset made at 10:00 is kept at 09:00 the next day (0.96
                            // days) and cleared at 11:00 (1.04 days); exactly one day is kept.
                            TimeSpan span = _timeProvider.GetUtcDateTimeNow().Subtract(a.PasswordResetDate.Value);

                            return span.TotalDays > 1;
                        }

                        // A secret with no date is treated as expired.
                        return true;
                    }

                    return false;
                }).ToArray();

                foreach (ServerUser expiredReset in expiredResets)
                {
                    // The value returned by RemoveResetPassword is what gets saved.
                    await _userDatabase.SaveAsync(expiredReset.RemoveResetPassword(), cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }
}
