/*
 * Creates a server administrator account or promotes an existing one. AddAdministratorAsync checks
 * that the username is non-empty and a valid email, then builds a user with four generated tokens.
 * It runs CreateCyveTorUserAdministratorAsync inside a scoped task that supplies the user service
 * and role database. That method finds the user, then either creates and unlocks them or, when
 * allowed, resets their password. It then moves them out of the no-UI role and into the
 * administrator and content editor roles. Each message passes through a per-call SecurityLogger.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.PasswordPolicy;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Server.Web.ScopedTasks;
using Oblatix.CyveTor.Shared.ConsoleWriting;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Security.SecurityTypes
{
    /// <summary>
    /// Holds only injected services; per-call state such as the logger and the result lives in
    /// locals, so concurrent calls share nothing mutable here.
    /// </summary>
    public class CyveTorSecurity : ISecurityService
    {
        private readonly IScopedTaskRunner _scopedTaskRunner;
        private readonly TokenGenerator _tokenGenerator;
        private readonly PasswordValidator _passwordValidator;
        private readonly ILogger<CyveTorSecurity> _logger;

        public CyveTorSecurity(IScopedTaskRunner scopedTaskRunner, TokenGenerator tokenGenerator, PasswordValidator passwordValidator, ILogger<CyveTorSecurity> logger)
        {
            _scopedTaskRunner = scopedTaskRunner;
            _tokenGenerator = tokenGenerator;
            _passwordValidator = passwordValidator;
            _logger = logger;
        }

        public async Task<AddAdministratorResult> AddAdministratorAsync(string username, string password, bool updateUserIfExists, bool logToConsole, CancellationToken cancellationToken)
        {
            var logger = new SecurityLogger(_logger, logToConsole);

            if (string.IsNullOrEmpty(username))
            {
                logger.Log(ConsoleWriterEntryType.Error, "Username required.");
                return AddAdministratorResult.InvalidUsername;
            }

            // The user object is built before the email check because ValidateEmail is a method on
            // it; the password is passed through unchanged and may be null.
            var cyveTorUser = new CyveTorUser(username, "Admin", password, _tokenGenerator.Generate(), _tokenGenerator.Generate(), _tokenGenerator.Generate(), _tokenGenerator.Generate());

            if (!cyveTorUser.ValidateEmail())
            {
                logger.Log(ConsoleWriterEntryType.Error, "Username must be a valid email address.");
                return AddAdministratorResult.InvalidUsername;
            }

            // The profiler scope wraps the whole scoped task and closes when the method returns.
            using (Profiler.Task("AddAdministrator (" + nameof(CyveTorUser) + ")"))
            {
                var result = AddAdministratorResult.Created;
                // The runner supplies the user service and the role database to the lambda, which
                // assigns the captured result; result keeps Created unless the lambda overwrites
                // it.
                await _scopedTaskRunner.ExecuteAsync(async (IUserService userService, ServerRoleDatabase serverRoleDatabase) =>
                {
                    result = await CreateCyveTorUserAdministratorAsync(cyveTorUser, userService, serverRoleDatabase, updateUserIfExists, logger, cancellationToken);
                }, cancellationToken);
                return result;
            }
        }

        private bool ValidatePassword(CyveTorUser cyveTorUser, SecurityLogger logger)
        {
            // The username is passed as the only entry in the array given to the validator with
            // the password.
            var passwordValidatorResult = _passwordValidator.Validate(cyveTorUser.Password, new[] {cyveTorUser.Username});

            if (!passwordValidatorResult.Success)
            {
                logger.Log(ConsoleWriterEntryType.Error, passwordValidatorResult.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The password is validated before any write, so a rejected password leaves the store
        /// untouched. Role changes run for both new and updated users, using the user record from
        /// GetAsync or CreateUserAsync.
        /// </summary>
        private async Task<AddAdministratorResult> CreateCyveTorUserAdministratorAsync(CyveTorUser cyveTorUser, IUserService userService, ServerRoleDatabase serverRoleDatabase, bool updateUserIfExists, SecurityLogger logger, CancellationToken cancellationToken)
        {
            logger.Log(ConsoleWriterEntryType.Info, "Checking if user already exists...");
            var user = await userService.GetAsync(cyveTorUser, cancellationToken).ConfigureAwait(false);

            if (user == null)
            {
                if (!ValidatePassword(cyveTorUser, logger))
                {
                    return AddAdministratorResult.InvalidPassword;
                }

                // The lookup result is replaced with the created record so that the role changes
                // below use its UserId.
                user = await userService.CreateUserAsync(cyveTorUser, cancellationToken).ConfigureAwait(false);
                await userService.UnlockUserAsync(cyveTorUser, cancellationToken).ConfigureAwait(false);
                logger.Log(ConsoleWriterEntryType.Info, "User created.");
            }
            else
            {
                logger.Log(ConsoleWriterEntryType.Info, "User found.");
            
                // Without the update flag, an existing user is left unchanged and no roles are
                // touched.
                if (!updateUserIfExists)
                {
                    return AddAdministratorResult.AlreadyExists;
                }

                // A null password skips validation and keeps the stored password; only the role
                // changes below are applied.
                if (cyveTorUser.Password != null)
                {
                    if (!ValidatePassword(cyveTorUser, logger))
                    {
                        return AddAdministratorResult.InvalidPassword;
                    }

                    await userService.ResetPasswordHardAsync(cyveTorUser, cancellationToken).ConfigureAwait(false);
                    logger.Log(ConsoleWriterEntryType.Info, "User password set.");
                }
            }

            // NoUiPermissions membership is removed before the Administrator and ContentEditor
            // roles are added, all on the server resource.
            await serverRoleDatabase.RemoveMembersAsync(new ResourceRoleKey(ResourceKey.Server, ServerRole.NoUiPermissions.ServerRoleId), cancellationToken, user.UserId).ConfigureAwait(false);
            await serverRoleDatabase.AddMembersAsync(new ResourceRoleKey(ResourceKey.Server, ServerRole.Administrator.ServerRoleId), cancellationToken, user.UserId).ConfigureAwait(false);
            logger.Log(ConsoleWriterEntryType.Success, $"User {user.Username} successfully set as server administrator.");
            await serverRoleDatabase.AddMembersAsync(new ResourceRoleKey(ResourceKey.Server, ServerRole.ContentEditor.ServerRoleId), cancellationToken, user.UserId).ConfigureAwait(false);
            logger.Log(ConsoleWriterEntryType.Success, $"User {user.Username} successfully set as server content editor.");

            // The same value is returned whether the user was created or an existing one was
            // updated.
            return AddAdministratorResult.Created;
        }
    }

    /// <summary>
    /// Pairs an ILogger with an optional console echo; AddAdministratorAsync creates one for each
    /// call from its logToConsole argument.
    /// </summary>
    public class SecurityLogger
    {
        private readonly ILogger _logger;
        private readonly bool _logToConsole;

        public SecurityLogger(ILogger logger, bool logToConsole)
        {
            _logger = logger;
            _logToConsole = logToConsole;
        }

        public void Log(ConsoleWriterEntryType entryType, string entry)
        {
            // Only Error and Warning map to their own levels; every other entry type, such as Info
            // or Success, is logged as Information.
            switch (entryType)
            {
                case ConsoleWriterEntryType.Error:
                    _logger.LogError(entry);
                    break;
                case ConsoleWriterEntryType.Warning:
                    _logger.LogWarning(entry);
                    break;
                default:
                    _logger.LogInformation(entry);
                    break;
            }

            // The console receives the original entry type, so a Success entry keeps its own type
            // there even though the logger recorded it as Information.
            if (_logToConsole)
            {
                ConsoleWriter.Write(entryType, entry);
            }
        }
    }
}
