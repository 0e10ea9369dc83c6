/*
 * Deletes a server user together with everything tied to that user: timelines, server roles,
 * leaves, notifications, annual leaves, team memberships, screenshots, user-scoped settings and
 * assignments. The first group of deletions runs inside a user context scope built for that user.
 * Team edits, cleanup, settings and assignments follow after that scope is disposed. The user
 * record itself is removed last.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.CyveTor.Server.Mailing;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Users {
    public partial class UserService : IUserService {
      public async Task RemoveAllUserReferencesAsync(ServerUser user, CancellationToken cancellationToken) {
        using var _ = Profiler.Task("UserService.RemoveAllUserReferences");
        // The scope carries the user, no authorization token and the user's settings scope, and it
        // stays open until the multitenancy block finishes.
        using (var userContextScope = _userContextScopeFactory.Create(
          new(user, AuthorizationToken.NotSet, SettingsScopes.User(user.UserId))
        )) {
          await DeleteUserTimelinesAsync(user.UserId, cancellationToken).ConfigureAwait(false);
          await _serverRoleDatabase.RemoveUserFromAllServerRolesAsync(user.UserId, cancellationToken);

          await _leaveService.DeleteAllForUserAsync(user.UserId, cancellationToken);
          await _notificationService.DeleteAllForUser(user.UserId, cancellationToken);

          // All annual leaves are loaded and filtered in memory. Each matching leave is then
          // deleted by id, one call per leave.
          AnnualLeave[] annualLeaves =
            (await _annualLeaveDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
            .Where(x => x.UserId == user.UserId)
            .ToArray();
          foreach (var annualLeave in annualLeaves) {
            await _annualLeaveDatabase.DeleteAsync(annualLeave.Id).ConfigureAwait(false);
          }

          // With multitenancy on, these calls delete leave types, tag combination lists and every
          // assignment for the tenant, not only the rows that belong to this user.
          if (_multitenancySettings.Enabled) {
            await _leaveTypeDatabase.DeleteAllForTenantAsync(cancellationToken).ConfigureAwait(false);
            await _tagCombinationListDatabase.DeleteAllForTenantAsync(cancellationToken).ConfigureAwait(false);

            var assignmentUpdater = await _assignmentUpdaterFactory.CreateAsync(cancellationToken).ConfigureAwait(false);

            using (assignmentUpdater) {
              assignmentUpdater.DeleteAll();
              await assignmentUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
            }
          }
        }

        var teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);

        // Only teams that list the user as a member are saved again, with that member removed.
        foreach (var team in teams) {
          if (team.Members.Any(x => x.UserId == user.UserId)) {
            await _teamDatabase.SaveAsync(team.RemoveMember(user.UserId), cancellationToken).ConfigureAwait(false);
          }
        }

        await CleanUp(user.UserId, cancellationToken).ConfigureAwait(false);

        await _screenshotsDiagnosticsService
          .DeleteScreenshotsForUserAsync(user.UserId.ToString(), cancellationToken).ConfigureAwait(false);

        var globalAppSettingsUpdater = await _globalAppSettings.GetUpdaterAsync(
          new[] { new SettingsScope("User", user.UserId.ToString()) },
          cancellationToken: cancellationToken
        ).ConfigureAwait(false);

        // Every root key under the user's settings scope is deleted, and stale email report data
        // for the user is collected. Both changes are committed together once.
        using (globalAppSettingsUpdater) {
          foreach (var key in globalAppSettingsUpdater.GetAllRootKeys()) {
            globalAppSettingsUpdater.Delete(key);
          }

          globalAppSettingsUpdater.CollectUserEmailReportGarbage(user.UserId, _logger, _timeProvider);

          await globalAppSettingsUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
        }

        // Without multitenancy, only assignments whose UserId matches are removed, so exactly one
        // of the two assignment branches runs.
        if (!_multitenancySettings.Enabled) {
          var assignmentUpdater = await _assignmentUpdaterFactory.CreateAsync(cancellationToken).ConfigureAwait(false);

          using (assignmentUpdater) {
            assignmentUpdater.DeleteRange(x => x.UserId == user.UserId);
            await assignmentUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
          }
        }

        // The user record goes last, after all references to it are gone.
        await _userDatabase.DeleteAsync(user.UserId, cancellationToken).ConfigureAwait(false);
      }
    }
}
