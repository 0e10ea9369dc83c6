using System.Collections;
using System.Collections.Concurrent;
using System.DirectoryServices;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.Versioning;
using System.Security.Principal;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Server.Tools;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.TimeManagement;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
	private readonly IUserDatabase _userDatabase;
	private readonly ServerRoleDatabase _serverRoleDatabase;
	private readonly TeamDatabase _teamDatabase;
	private readonly LeaveService _leaveService;
	private readonly LeaveTypeDatabase _leaveTypeDatabase;
	private readonly IWindowsUserFinder _windowsUserFinder;
	private readonly ITimelineService _timelineService;
	private readonly PasswordHasher _passwordHasher;
	private readonly ScreenshotsDiagnosticsService _screenshotsDiagnosticsService;
	private readonly GlobalAppSettings _globalAppSettings;
	private readonly ILogger<UserService> _logger;
	private readonly TokenGenerator _tokenGenerator;
	private readonly IUserContextScopeFactory _userContextScopeFactory;
	private readonly IMultitenancySettings _multitenancySettings;
	private readonly NotificationService _notificationService;
	private readonly TagCombinationListDatabase _tagCombinationListDatabase;
	private readonly AnnualLeaveDatabase _annualLeaveDatabase;
	private readonly AssignmentUpdaterFactory _assignmentUpdaterFactory;
	private readonly TimeProvider _timeProvider;
	private readonly IServerLicenseReader _licenseReader;
	public bool CanEditUsers => true;
	/// <summary>
	/// One lock instance per service, keyed by user source; it only serializes callers within this
	/// process.
	/// </summary>
	private readonly AsyncLockWithKey _getOrCreateUserLock = new AsyncLockWithKey(true);

	public UserService(IUserDatabase userDatabase, ServerRoleDatabase serverRoleDatabase,
		TeamDatabase teamDatabase, LeaveService leaveService, LeaveTypeDatabase leaveTypeDatabase,
		IWindowsUserFinder windowsUserFinder, ITimelineService timelineService, PasswordHasher passwordHasher,
		ScreenshotsDiagnosticsService screenshotsDiagnosticsService, GlobalAppSettings globalAppSettings,
		ILogger<UserService> logger, TokenGenerator tokenGenerator,
		IUserContextScopeFactory userContextScopeFactory, IMultitenancySettings multitenancySettings,
		NotificationService notificationService, IServiceProvider serviceProvider,
		TagCombinationListDatabase tagCombinationListDatabase,
		AnnualLeaveDatabase annualLeaveDatabase, AssignmentUpdaterFactory assignmentUpdaterFactory,
		TimeProvider timeProvider)
	{
		_userDatabase = userDatabase;
		_serverRoleDatabase = serverRoleDatabase;
		_teamDatabase = teamDatabase;
		_leaveService = leaveService;
		_leaveTypeDatabase = leaveTypeDatabase;
		_windowsUserFinder = windowsUserFinder;
		_timelineService = timelineService;
		_passwordHasher = passwordHasher;
		_screenshotsDiagnosticsService = screenshotsDiagnosticsService;
		_globalAppSettings = globalAppSettings;
		_logger = logger;
		_tokenGenerator = tokenGenerator;
		_userContextScopeFactory = userContextScopeFactory;
		_multitenancySettings = multitenancySettings;
		_notificationService = notificationService;
		_tagCombinationListDatabase = tagCombinationListDatabase;
		_annualLeaveDatabase = annualLeaveDatabase;
		_assignmentUpdaterFactory = assignmentUpdaterFactory;
		_timeProvider = timeProvider;
		// The license reader is taken from the service provider rather than injected directly, so
		// a missing registration fails at construction time.
		_licenseReader = serviceProvider.GetRequiredService<IServerLicenseReader>();
	}

	public async Task DeleteAsync(int userId, CancellationToken cancellationToken)
	{
		await _userDatabase.DeleteAsync(userId, cancellationToken);
	}

	public async Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken)
	{
		await _userDatabase.RemoveApiKeysOfDeletedUsersAsync(cancellationToken);
	}

	[SupportedOSPlatform("windows")]
	public async Task UpdateUserDetailsFromActiveDirectoryAsync(IEnumerable<ServerUser> users,
		CancellationToken cancellationToken)
	{
		// Users without a DomainUserId are skipped, so database-only accounts keep their stored
		// full name.
		foreach (var user in users)
		{
			if (user.DomainUserId != null)
			{
				// The name returned by TryGetUserFullNameAsync is written as it comes, so whatever
				// it returns for an account it cannot resolve replaces the stored full name.
				var name = await _windowsUserFinder.TryGetUserFullNameAsync(user.DomainUserId, cancellationToken);
				await _userDatabase.SetFullNameAsync(user, name, cancellationToken);
			}
		}
	}

	[SupportedOSPlatform("windows")]
	public async Task RenameDuplicateUsernamesAsync(CancellationToken cancellationToken)
	{
		// Reading the duplicates and renaming them are two steps, so users created between them
		// are not covered until the next run.
		var duplicateUsers = await _userDatabase.GetDuplicateUsersAsync(cancellationToken);
		await RenameDuplicateUsersAsync(duplicateUsers, cancellationToken);
	}

	/// <summary>
	/// Users are resolved one after another, each under its own key lock; the result keeps the
	/// input order, and an empty input gives an empty array.
	/// </summary>
	public async Task<ServerUser[]> GetOrCreateUsersAsync(IEnumerable<IUserSource> userSources,
		CancellationToken cancellationToken)
	{
		var result = new List<ServerUser>();
		foreach (var userSource in userSources)
		{
			var getUserResult = await GetOrCreateUserAsync(userSource, cancellationToken);
			result.Add(getUserResult.User);
		}

		return result.ToArray();
	}

	public async Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource,
		CancellationToken cancellationToken)
	{
		// Concurrent calls for the same user source are serialized per key, so two requests cannot
		// both miss the lookup and each create a row for one account; calls for different keys
		// still run in parallel.
		var lockKey = CreateLockKeyForUserSource(userSource);
		using var locker = await _getOrCreateUserLock.LockAsync(lockKey);

		// The lookup must run inside the lock; checking before taking it would reopen the window
		// in which a duplicate user is created.
		var user = await GetAsync(userSource, cancellationToken);
		if (user != null)
		{
			return HandleExistingUser(user);
		}

		user = await CreateUserAsync(userSource, cancellationToken);
		return HandleNewUser(user);
	}

	public async Task<ServerUser?> GetAsync(IUserSource userSource, CancellationToken cancellationToken)
	{
		if (userSource is DomainOrLocalUserSource domainOrLocalUserSource)
		{
			WindowsAccountResolvingResult result;
			// Each account type resolves a SID in its own way; when resolving fails the switch
			// falls through to the username lookup below instead of returning null.
			switch (domainOrLocalUserSource.WindowsAccountType)
			{
				case WindowsAccountType.Auto:
				{
					result = _windowsUserFinder.TryResolveUserPrincipalName(domainOrLocalUserSource.Username,
						out _, out var userPrincipalName);
					if (result is WindowsAccountResolvingResult.OK)
					{
						var accountSid = _windowsUserFinder.ResolveWindowsAccountSid(domainOrLocalUserSource.Username);
						return await _userDatabase.GetUserBySidAsync(accountSid, cancellationToken);
					}

					break;
				}
				case WindowsAccountType.User:
				{
					// For an explicit user account the SID is resolved from the resolved domain
					// user id, while the Auto case resolves it from the raw username.
					result = _windowsUserFinder.TryResolveUserPrincipalName(domainOrLocalUserSource.Username,
						out var domainUserId, out _);
					if (result is WindowsAccountResolvingResult.OK)
					{
						var accountSid = _windowsUserFinder.ResolveWindowsAccountSid(domainUserId);
						return await _userDatabase.GetUserBySidAsync(accountSid, cancellationToken);
					}

					break;
				}
				default:
				{
					result = _windowsUserFinder.TryResolveWindowsAccount(domainOrLocalUserSource.Username,
						out _, out _);
					if (result is WindowsAccountResolvingResult.OK)
					{
						var accountSid = _windowsUserFinder.ResolveWindowsAccountSid(domainOrLocalUserSource.Username);
						return await _userDatabase.GetUserBySidAsync(accountSid, cancellationToken);
					}

					break;
				}
			}

			// A username with upper-case letters falls back to its lower-cased form, so rows
			// stored under the lower-cased name are still found; the plain username is only looked
			// up when it already equals its invariant lower-case form.
			if (userSource.Username != userSource.Username.ToLower(System.Globalization.CultureInfo.InvariantCulture))
			{
				// This uses the current culture while the comparison above uses the invariant
				// culture, so in some cultures the looked-up name can differ from what the check
				// assumed.
				var oldLowerCaseUsername = userSource.Username.ToLower();
				return await _userDatabase.GetUserByUsernameAsync(oldLowerCaseUsername, cancellationToken);
			}

			return await _userDatabase.GetUserByUsernameAsync(userSource.Username, cancellationToken);
		}
		else if (userSource is DbUserSource dbUserSource)
		{
			return await _userDatabase.GetUserByUsernameAsync(dbUserSource.Username, cancellationToken);
		}
		else
		{
			// Only domain or local and database user sources are recognised; any other source
			// yields null, so GetOrCreateUserAsync goes on to create a user for it.
			return null;
		}
	}

	public async Task<ServerUser> CreateUserAsync(IUserSource cyveTorUser, CancellationToken cancellationToken)
	{
		await LogMemoryUsage("CyveTorUserService.GetOrCreateUser - before _userDatabase.CreateAsync");

		var user = await _userDatabase.CreateAsync(cyveTorUser, cancellationToken);

		await LogMemoryUsage("CyveTorUserService.GetOrCreateUser - after _userDatabase.CreateAsync");
		return user;
	}

	public async Task<ServerUser> UnlockUserAsync(IUserSource user, CancellationToken cancellationToken)
	{
		await LogMemoryUsage("CyveTorUserService.UnlockUser - before _userDatabase.UnlockAsync");

		var unlocked = await _userDatabase.UnlockAsync(user, cancellationToken);

		await LogMemoryUsage("CyveTorUserService.UnlockUser - after _userDatabase.CreateAsync");
		return unlocked;
	}

	public async Task<ServerUser> LockUserAsync(IUserSource user, CancellationToken cancellationToken)
	{
		await LogMemoryUsage("CyveTorUserService.LockUser - before _userDatabase.LockAsync");

		var locked = await _userDatabase.LockAsync(user, cancellationToken);

		await LogMemoryUsage("CyveTorUserService.LockUser - after _userDatabase.CreateAsync");
		return locked;
	}

	public async Task<ServerUser> SetPrimaryTeamAsync(int userId, int? primaryTeamId,
		CancellationToken cancellationToken = default)
	{
		var user = await _userDatabase.SetPrimaryTeamAsync(userId, primaryTeamId, cancellationToken);
		return user;
	}

	public async Task<ServerUser> ForgetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
	{
		// A new salt is generated on every call, so hashing the same password twice gives
		// different hashes.
		var passwordHash = _passwordHasher.Hash(cyveTorUser.Password!, PasswordSalt.GenerateNewSalt(),
			cyveTorUser.Username);
		var user = await _userDatabase.GetUserByUsernameAsync(cyveTorUser.Username, cancellationToken);

		// An unknown username throws instead of returning null, unlike GetAsync.
		if (user == null)
		{
			throw new Exception("User not found.");
		}

		return user;
	}
}
