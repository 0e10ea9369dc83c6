/*
 * Removes a user and the data tied to that user. Delete loads the user by id, saves the result of
 * user.Delete() and passes the saved record on to RemoveAllUserReferencesAsync. CleanUp strips the
 * user's custom work-time entries from the app settings. DeleteUserTimelinesAsync deletes every
 * timeline that belongs to the user.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.SystemInformation;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {

        /// <summary>
        /// Returns without changes when no user matches or the user is already deleted, so calling
        /// it again has no effect.
        /// </summary>
        public async Task Delete(
            int userId,
            CancellationToken cancellationToken)
        {
            using (_ = Profiler.Task("UserService.Delete"))
            {
                var users = await _userDatabase
                    .GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken)
                    .ConfigureAwait(false);

                // SingleOrDefault throws if the query returns more than one user.
                var user = users.SingleOrDefault();

                if (user == null || user.Deleted) return;

                // The saved record replaces the loaded one, so reference removal works on the
                // deleted state.
                user = await _userDatabase
                    .SaveAsync(user.Delete(), cancellationToken)
                    .ConfigureAwait(false);

                await RemoveAllUserReferencesAsync(user, cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        public async Task CleanUp(
            int userId,
            CancellationToken cancellationToken)
        {
            var snapshot = _globalAppSettings.GetSnapshot();

            var isOidc = snapshot.AuthenticationType() == "OpenIdConnect";

            IGlobalAppSettingsUpdater updater;

            // The updater from GetUpdaterAsync is used only when authentication is OpenIdConnect
            // and multitenancy is on. In every other case the global-scope updater is used.
            if (isOidc && snapshot.MultitenancyEnabled())
            {
                updater = await _globalAppSettings
                    .GetUpdaterAsync(CancellationToken.None);
            }
            else
            {
                updater = await _globalAppSettings
                    .GetUpdaterForGlobalScopeAsync(CancellationToken.None);
            }

            // The updater is disposed when the block ends, whether or not a commit happened.
            using (updater)
            {
                var settings = updater.GetWorkTimeCustomWorkTime();
                var toRemove = settings.Where(s => s.UserId == userId).ToArray();

                // A commit is made only when the user has entries. With no matches, nothing is
                // written.
                if (toRemove.Any())
                {
                    settings.RemoveRange(toRemove);
                    updater.SetWorkTimeCustomWorkTime(settings);

                    await updater
                        .CommitAsync(cancellationToken)
                        .ConfigureAwait(false);
                }
            }
        }

        private async Task DeleteUserTimelinesAsync(
            int userId,
            CancellationToken cancellationToken)
        {
            var timelines = await _timelineService
                .GetTimelinesAsync(cancellationToken)
                .ConfigureAwait(false);

            // Every timeline is fetched and filtered here by owner, then deleted one at a time
            // with the reason "DeleteUser".
            foreach (var timeline in timelines.Where(t => t.UserId == userId))
            {
                await _timelineService.DeleteTimelineAsync(
                    timeline.TimelineKey,
                    "DeleteUser",
                    cancellationToken: cancellationToken)
                    .ConfigureAwait(false);
            }
        }
    }
}
