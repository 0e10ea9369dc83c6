using Oblatix.CyveTor.Server.ActiveDir;
using Oblatix.CyveTor.Server.Appointments;
using Oblatix.CyveTor.Server.Bookmarks;
using Oblatix.CyveTor.Server.Categories;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Server.GraphWork;
using Oblatix.CyveTor.Server.Holidays;
using Oblatix.CyveTor.Server.Mailing.Data;
using Oblatix.CyveTor.Server.Mailing.TemplatesMail;
using Oblatix.CyveTor.Server.Overtime;
using Oblatix.CyveTor.Server.Reports;
using Oblatix.CyveTor.Server.Reports.Data;
using Oblatix.CyveTor.Server.Roles;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Tags;
using Oblatix.CyveTor.Server.Teams;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.AdminPanel.Users;
using Oblatix.CyveTor.Shared.ActivityWork;
using Oblatix.CyveTor.Shared.Appointments;
using Oblatix.CyveTor.Shared.Bookmarks;
using Oblatix.CyveTor.Shared.Categories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Roles;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.UiHandlers.Mailing.Data;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.WorkAllDays;
using Oblatix.CyveTor.Shared.WorkTime;
using System.Runtime.Versioning;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;

namespace Oblatix.CyveTor.Server.Users
{
    /// <summary>
    /// UserService is used for handling user activities.
    /// </summary>
    public partial class UserService : IUserService
    {
        /// <summary>
        /// Resets password for user.
        /// </summary>
        public async Task<ServerUser> ResetPasswordAsync(CyveTorUser cyveTorUser,
            CancellationToken cancellationToken)
        {
            // The plain password is generated and hashed once up front, but only the Local and
            // default branches use the hash; the cloud branch changes the password by its own
            // path.
            var password = UserPasswordsUtils.GetRandomPasswordForUser();
            var passwordHash = UserPasswordsUtils.GetPasswordHashAndSaltCombined(password);

            var userType = cyveTorUser.ParseToLocalUserSource();

            switch (userType)
            {
                case UserType.Local:
                    // The true flag is passed together with the new hash, matching the default
                    // branch that sets ResetPassword.
                    return await SetUserPasswordAsync((CyveTorUser)cyveTorUser, passwordHash, true, cancellationToken);
                case UserType.CloudUser:
                    // Cloud users are looked up again by username before their password is changed
                    // through the register helpers.
                    var cloudUser = await FindUserAsync(cyveTorUser.Username, cancellationToken: cancellationToken);
                    return await UiHandlers.App.Public.Register.Functions.ServerOwnerRegisterHelpers.ChangePasswordForCloudUser(cloudUser);
                default:
                    // Works on a copy of the stored user, so the hash and ResetPassword flag take
                    // effect only through SaveUserAsync.
                    var user = await FindCopyOfUserAsync(cyveTorUser.Username, cancellationToken: cancellationToken);
                    user.PasswordHash = passwordHash;
                    user.ResetPassword = true;

                    return await SaveUserAsync(user, cancellationToken: cancellationToken);
            }
        }

        /// <summary>
        /// Resets the user password "by force".
        /// This will work even for server owners
        /// </summary>
        public async Task<ServerUser> ResetPasswordHardAsync(CyveTorUser cyveTorUser,
            CancellationToken cancellationToken)
        {
            // Unlike ResetPasswordAsync, this path does not switch on user type and sets the plain
            // Password, which SaveUserWithPasswordAsync stores.
            var user = await FindUserAsync(cyveTorUser.Username, cancellationToken: cancellationToken);
            
            // Generated password is 12 characters long.
            const int passwordLength = 12;
            user.Password = CyveTorUser.GenerateRandomPassword(passwordLength);
            await SaveUserWithPasswordAsync(user, cancellationToken: cancellationToken);
            return user;
        }


        /// <summary>
        /// Change a users e-mail
        /// </summary>
        public async Task ChangeUserEmailAsync(int userId, string email, CancellationToken cancellationToken)
        {
            // Only the side effect matters here; the reader result is neither consumed nor
            // returned.
            var requestDboAsync = await _data.CreateSqlRequestAsync(cancellationToken: cancellationToken);

            // Upsert in one batch: update the existing UserEmail row, and insert one only when no
            // row matched, so a user has at most one e-mail row and a first call creates it.
            await requestDboAsync
                .InputParameter("id", userId)
                .InputParameter("email", email)
                .ExecuteReaderAsync("BEGIN\r\n\tUPDATE UserEmail SET Email = @email WHERE UserId = @id\r\n\tIF @@ROWCOUNT = 0\r\n\t\tINSERT INTO UserEmail (UserId, Email) VALUES (@id, @email)\r\nEND");
        }


        /// <summary>
        /// Removes all expired password reset secrets.
        /// </summary>
        public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
        {
            var dbo = await _data.CreateSqlRequestAsync(cancellationToken: cancellationToken);
            // The cutoff uses the database server's UTC clock, not the application clock, so a
            // secret whose ExpiresUtc equals the current moment counts as expired and is removed.
            await dbo.ExecuteNonQueryAsync("DELETE FROM UserPasswordReset WHERE ExpiresUtc <= GETUTCDATE()");
        }



        /// <summary>
        /// Sets password reset error on user.
        /// </summary>
        public async Task SetMailErrorAsync(int userId, string mailError, CancellationToken cancellationToken)
        {
            // Overwrites any earlier MailError; a null mailError is passed through as given. An
            // unknown userId updates no row and raises nothing.
            await _data.ExecuteNonQueryAsync(
                "UPDATE [User] " +
                "SET MailError = @mailError " +
                "WHERE UserId = @userId",
                new
                {
                    userId, mailError
                }, cancellationToken: cancellationToken);
        }

        public IUserSource CreateUserSource(string username,
                                            string displayName = null,
                                            string password = null,
                                            string token = null,
                                            string cookieSecret = null,
                                            string lockSecret = null,
                                            string passwordResetSecret = null)
        {
            return new CyveTorUser(username,
                                     displayName,
                                     password,
                                     token,
                                     cookieSecret,
                                     lockSecret,
                                     passwordResetSecret);
        }

        /// <summary>
        /// Uses System.DirectoryServices, so it is marked Windows-only; callers on other platforms
        /// get an analyzer warning.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private async Task UpdateUserDetailsFromActiveDirectoryAsync(ServerUser user,
                                                                     CancellationToken cancellationToken = default)
        {
            // Usernames that are not valid Windows names are skipped before any directory lookup.
            if (!_windowsUserUtils.IsValidWindowsUsername(user.Username)) return;

            var adDetails = _activeDirectory.TryGetUserDetails(user.Username);

            // An empty or missing directory display name never overwrites the stored one.
            if (!string.IsNullOrEmpty(adDetails.displayName))
            {
                //update the "Full name"
                await SetUserDisplayNameAsync(user, adDetails.displayName, cancellationToken);
            }
        }

        public async Task<ServerUser> DeactivateAsync(ServerUser serverUser, CancellationToken cancellationToken)
        {
            // References are removed before the user is marked Deleted and saved, so a failure
            // partway leaves the user still active rather than deleted with dangling data.
            await RemoveAllUserReferencesAsync(serverUser, cancellationToken);
            serverUser.Deleted = true;

            return await SaveUserAsync(serverUser, cancellationToken: cancellationToken);
        }

        private async Task RemoveAllUserReferencesAsync(ServerUser user, CancellationToken cancellationToken)
        {
            var userId = user.UserId;
            // These steps run one after another against the same data object with no surrounding
            // transaction shown; if one throws, the earlier removals stay done and the later ones
            // never run.
            await AnnualLeaveDataServiceExtension.DeleteAllAllowedLeaveForUser(_data, userId, cancellationToken);
            await DeleteUserTimelinesAsync(userId, cancellationToken);
            // Graph work is recalculated only after the user's timelines are gone, so the
            // recalculation no longer sees them.
            await GraphWorkUserDataExtension.RecalculateGhWorkAfterUserDeactivateAsync(userId,
                                                                                       _data,
                                                                                       cancellationToken);
            await TagDataExtension.ResetTagPickerTagReferences(userId, _data, cancellationToken);
            await CustomDateSystemDataExtension.ResetUserReferenceInCustomDateSystem(userId,
                                                                                     _data,
                                                                                     cancellationToken);
            
            // Roles are removed through the user object rather than only the id, unlike most steps
            // here.
            await RemoveRolesForUserAsync(user, cancellationToken);
            await DeleteCustomWorkTimeSettingsAsync(userId, cancellationToken);
            await OvertimeWorkDataExtensions.ResetOvertimeWorkUserReferences(_data, userId, cancellationToken);
            await OvertimeWorkDataExtensions.RemoveAllUserOvertimeWork(_data, userId, cancellationToken);
            await TeamDataExtension.RemoveUserEmail(_data, userId, cancellationToken);
            await UseServerUserReport.RemoveUserReportsAsync(userId, _data, cancellationToken);
            await ServerUserUserTaskForje.RemoveUserTasksAsync(userId, _data, cancellationToken);
            await ServerUserUserTaskForje.RemoveUserTemplatesAsync(userId, _data, cancellationToken);

            await BookmarkGatheringSeries.DeleteUserBookmarks(userId, _data, cancellationToken);
            await WorkDayRangeDataExtension.DeleteWorkDayRangesAsync(userId, _data, cancellationToken);
            await AppointmentDataExtension.DeleteUserAppointmentsAsync(userId, _data, cancellationToken);

            await new Users.Feedback.UserFeedbackUserService(_data).DeleteUserFeedbackAsync(userId, cancellationToken);
            await AlertsCommon.DeleteUserAlerts(_data, userId, cancellationToken);
            await new Users.LimitRequests.UserLimitRequestsService(_data).DeleteUserLimitRequestsAsync(userId, cancellationToken);
   
            await ReportsService.RemoveReportsForUser(_data, userId, cancellationToken);
            // Last step: team membership is handled after the user's reports and other data are
            // removed. The service itself is passed in so the extension can call back into it.
            await TeamDataExtension.RemoveUserFromOneMemberTeam(this,
                                                                _data,
                                                                userId, cancellationToken);
        }

        private async Task DeleteCustomWorkTimeSettingsAsync(int userId, CancellationToken cancellationToken)
        {
            var customWorkTimeSettingsService = new CustomWorkTimeSettingsService(_data);
            var customsWorkTimeSettings = await customWorkTimeSettingsService.GetCustomWorkTimeAsync(cancellationToken);
            // All custom work time settings are loaded and filtered in memory; each owned one is
            // removed by a separate call.
            foreach (var setting in customsWorkTimeSettings.Where(cs => cs.OwnerId == userId))
            {
                await customWorkTimeSettingsService.RemoveCustomWorkTimeSettingAsync(setting.Id, cancellationToken);
            }
        }

        private async Task DeleteUserTimelinesAsync(int userId, CancellationToken cancellationToken)
        {
            // Loads every timeline and keeps only those owned by this user; with none, an empty
            // list is passed on.
            var timelines = await new TimelineService(_data).GetAllTimelinesAsync(cancellationToken);

            var userTimelines = timelines.Where(t => t.OwnerId == userId).ToList();

            await _timelineDataManager.RemoveTimelinesAsync(userTimelines, cancellationToken);
        }
        public async Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken = default)
        {
            var users = await GetAllUsersAsync(cancellationToken);
            // Strictly less than: when the count equals LicenseLimit the method returns false, so
            // one more user can be added only while below the limit. Every user returned by
            // GetAllUsersAsync is counted.
            return users.Count() < LoginService.LicenseLimit;
        }
        
        public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(
            IEnumerable<ServerUser> users,
            int currentUserId,
            CancellationToken cancellationToken = default)
        {
            var currentUserRoles = await GetUserRolesAsync(currentUserId, cancellationToken);
            var serverUserRoles = await _roleService.GetServerUserRolesAsync(cancellationToken);

            // Operations the current user may perform are resolved once and shared by all target
            // users.
            var currentUserAllowedOperations = await GetAllowedOperationsAsync(currentUserId, cancellationToken);
            var allowedOperations = new Dictionary<int, IReadOnlySet<ServerUserOperation>>();

            var userList = users.ToList();
            // Roles for all listed users are fetched in one call rather than per user.
            var allUsersIdList = userList.Select(x => x.UserId);
            var otherRolesPerUserDictionary = await GetRolesForUsersAsync(allUsersIdList);

            var usersOperationBuilder = new UsersAllowedOperationsBuilder(allowedOperations,
                                                                          userList,
                                                                          serverUserRoles,
                                                                          otherRolesPerUserDictionary,
                                                                          currentUserId,
                                                                          currentUserRoles,
                                                                          currentUserAllowedOperations);


            // Each Append call fills entries in allowedOperations through the builder, which holds
            // that same dictionary.
            await usersOperationBuilder.AppendCanResetPasswordAsync();
            await usersOperationBuilder.AppendEditOperationAsync();
            await usersOperationBuilder.AppendRemoveOperationAsync();
            await usersOperationBuilder.AppendResetUserApplicationDataAsync();
            await usersOperationBuilder.AppendCanSendEmailOperationAsync();

            return allowedOperations;
        }


        public async Task<bool> CheckAllowedOperationsAsync(ServerUser user, int currentUserId,
                                                            ServerUserOperation serverUserOperation,
                                                            CancellationToken cancellationToken = default)
        {
            // Wraps the single user in a one-item collection and delegates to the collection
            // overload.
            return await CheckAllowedOperationsAsync([user], currentUserId, serverUserOperation, cancellationToken);
        }
    }
}
