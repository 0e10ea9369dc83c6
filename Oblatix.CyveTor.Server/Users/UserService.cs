/*
 * Holds the collaborators that every part of UserService shares and exposes a few thin entry
 * points over them. The constructor stores each dependency in a readonly field, except the license
 * reader, which it resolves from the service provider. DeleteAsync removes only the user record.
 * The two Windows-only methods forward to the private name update and duplicate-username renaming.
 */
using System.Runtime.Versioning;
using Oblatix.CyveTor.Server.ActiveDirectory;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.KeySystem;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Timelines;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
	/// <summary>
	/// Every read and save in the partial class goes through this store; lookups by type and key
	/// call SingleOrDefault, so more than one match throws.
	/// </summary>
	private readonly IUserDatabase _userDatabase;
	private readonly ServerRoleDatabase _serverRoleDatabase;
	private readonly TeamDatabase _teamDatabase;
	private readonly LeaveService _leaveService;
	private readonly LeaveTypeDatabase _leaveTypeDatabase;
	private readonly IWindowsUserFinder _windowsUserFinder;
	private readonly ITimelineService _timelineService;
	/// <summary>
	/// Hashes the new password on reset and unlock; those paths save the hash, not the plain
	/// password.
	/// </summary>
	private readonly PasswordHasher _passwordHasher;
	private readonly ScreenshotsDiagnosticsService _screenshotsDiagnosticsService;
	/// <summary>
	/// Read through snapshots for the authentication type, and also asked for an updater when a
	/// user's personal settings are deleted.
	/// </summary>
	private readonly GlobalAppSettings _globalAppSettings;
	private readonly ILogger<UserService> _logger;
	private readonly TokenGenerator _tokenGenerator;
	/// <summary>
	/// Creates the user scope in which timelines, server roles, leaves, notifications and annual
	/// leaves are removed.
	/// </summary>
	private readonly IUserContextScopeFactory _userContextScopeFactory;
	/// <summary>
	/// When enabled, reference removal clears the tenant's leave types, tag combination lists and
	/// all assignments; otherwise only the user's own assignments are deleted.
	/// </summary>
	private readonly IMultitenancySettings _multitenancySettings;
	private readonly NotificationService _notificationService;
	private readonly TagCombinationListDatabase _tagCombinationListDatabase;
	private readonly AnnualLeaveDatabase _annualLeaveDatabase;
	private readonly AssignmentUpdaterFactory _assignmentUpdaterFactory;
	/// <summary>
	/// Passed to the email-report cleanup that runs while a user's settings are deleted.
	/// </summary>
	private readonly TimeProvider _timeProvider;
	/// <summary>
	/// GetLicenseInfo may return null, and the seat limit then falls back to 1.
	/// </summary>
	private readonly IServerLicenseReader _licenseReader;
	private readonly Func<IActiveDirectoryApi> _activeDirectoryApi;
	/// <summary>
	/// Always true for this service.
	/// </summary>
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
		TimeProvider timeProvider, Func<IActiveDirectoryApi> activeDirectoryApi)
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
		_activeDirectoryApi = activeDirectoryApi;
		// The license reader is taken from the service provider rather than injected directly, so
		// a missing registration fails at construction time.
		_licenseReader = serviceProvider.GetRequiredService<IServerLicenseReader>();
	}

	/// <summary>
	/// Only the user record is deleted; teams, settings, assignments and other references stay,
	/// unlike RemoveAllUserReferencesAsync.
	/// </summary>
	public async Task DeleteAsync(int userId, CancellationToken cancellationToken)
	{
		await _userDatabase.DeleteAsync(userId, cancellationToken);
	}

	/// <summary>
	/// Users are updated one after another, each awaited before the next starts.
	/// </summary>
	[SupportedOSPlatform("windows")]
	public async Task UpdateUserDetailsFromActiveDirectoryAsync(IEnumerable<ServerUser> users,
		CancellationToken cancellationToken)
	{
		await UpdateNamesFromActiveDirectory(users, cancellationToken);
	}

	/// <summary>
	/// Extra accounts sharing a username, compared case-insensitively, are renamed with an "_old"
	/// suffix; the Windows account lookup inside runs only under Windows authentication.
	/// </summary>
	[SupportedOSPlatform("windows")]
	public async Task RenameDuplicateUsernamesAsync(CancellationToken cancellationToken)
	{
		await RenameDuplicateUsernames(cancellationToken);
	}
}
