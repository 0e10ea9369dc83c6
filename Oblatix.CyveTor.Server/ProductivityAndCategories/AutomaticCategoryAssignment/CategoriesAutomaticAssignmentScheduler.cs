/*
 * Keeps one AsyncTaskScheduler per tenant, or a single one under NoTenantUserId when multitenancy
 * is off, that repeatedly runs the automatic category assignment service. StartAsync creates
 * schedulers for tenants whose settings enable the feature, and Schedule creates one on demand for
 * the current tenant. Each run returns the delay before its next run: one hour after success, one
 * minute after an error, and null on cancellation or when the tenant's user no longer exists. The
 * dictionary and the stop flag are only touched under _syncRoot, while awaiting a scheduler's stop
 * or pause happens after the lock is released.
 */
using System.Reactive.Disposables;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment;

public class CategoriesAutomaticAssignmentScheduler
{
    /// <summary>
    /// Keyed by tenant user id, or by NoTenantUserId in single-tenant mode, so each tenant has at
    /// most one scheduler.
    /// </summary>
    private readonly Dictionary<int, AsyncTaskScheduler> _taskSchedulersByUsers = new();
    private readonly object _syncRoot = new();
    private readonly CategoriesAutomaticAssignmentService _categoriesAutomaticAssignmentService;
    private readonly GlobalAppSettings _appSettings;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly ILogger<CategoriesAutomaticAssignmentScheduler> _logger;
    private readonly IObserver<AutomaticCategoriesUpdateRunningChanged> _updateRunningChangedObserver;
    private readonly IUserDatabase _userDatabase;
    private readonly UserContextFactory _userContextFactory;
    private readonly IUserContextScopeFactory _userContextScopeFactory;
    private readonly IUserAccessor _userAccessor;

    /// <summary>
    /// Sentinel key used when multitenancy is disabled.
    /// </summary>
    private const int NoTenantUserId = -1;
    /// <summary>
    /// Once set by StopAsync, Schedule ignores further calls.
    /// </summary>
    private bool _isStopped;

    public CategoriesAutomaticAssignmentScheduler(
        CategoriesAutomaticAssignmentService categoriesAutomaticAssignmentService,
        GlobalAppSettings appSettings,
        IMultitenancySettings multitenancySettings,
        ILogger<CategoriesAutomaticAssignmentScheduler> logger,
        IObserver<AutomaticCategoriesUpdateRunningChanged> updateRunningChangedObserver,
        IUserDatabase userDatabase,
        UserContextFactory userContextFactory,
        IUserContextScopeFactory userContextScopeFactory,
        IUserAccessor userAccessor)
    {
        _categoriesAutomaticAssignmentService = categoriesAutomaticAssignmentService;
        _appSettings = appSettings;
        _multitenancySettings = multitenancySettings;
        _logger = logger;
        _updateRunningChangedObserver = updateRunningChangedObserver;
        _userDatabase = userDatabase;
        _userContextFactory = userContextFactory;
        _userContextScopeFactory = userContextScopeFactory;
        _userAccessor = userAccessor;
    }

    public async Task StopAsync()
    {
        AsyncTaskScheduler[] taskSchedulersOfUsers;
        lock (_syncRoot)
        {
            _isStopped = true;
            // The schedulers are copied and the map is cleared under the lock, so each StopAsync
            // can be awaited outside it.
            taskSchedulersOfUsers = _taskSchedulersByUsers.Values.ToArray();
            _taskSchedulersByUsers.Clear();
        }

        foreach (var taskScheduler in taskSchedulersOfUsers)
        {
            await taskScheduler.StopAsync().ConfigureAwait(false);
        }
    }

    public async Task<IDisposable> PauseAsync()
    {
        var userId = GetUserIdToUse();
        AsyncTaskScheduler? taskScheduler;
        lock (_syncRoot)
        {
            // Looks up the scheduler of the current tenant only.
            if (!_taskSchedulersByUsers.TryGetValue(userId, out taskScheduler))
            {
                // With no scheduler for this tenant there is nothing to pause, so an empty
                // disposable keeps the caller's dispose pattern uniform.
                return Disposable.Empty;
            }
        }

        // The pause is awaited outside the lock, and the handle it returns is passed straight to
        // the caller.
        return await taskScheduler.PauseAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Stops the automatic category assignment scheduler for the current tenant.
    /// </summary>
    public async Task StopForTenantAsync()
    {
        await RemoveSchedulerForTenantAsync(GetUserIdToUse()).ConfigureAwait(false);
    }

    public void Schedule(TimeSpan time)
    {
        int userIdToUse;
        lock (_syncRoot)
        {
            if (_isStopped)
            {
                return;
            }

            // The key depends on the current user: with multitenancy on and user 7 it is 7,
            // otherwise -1.
            userIdToUse = GetUserIdToUse();
            if (!_taskSchedulersByUsers.TryGetValue(userIdToUse, out var taskScheduler))
            {
                // An existing scheduler is reused, so repeated calls only reschedule it.
                taskScheduler = new(ct => ProcessRequestsAsync(userIdToUse, ct));
                _taskSchedulersByUsers.Add(userIdToUse, taskScheduler);
            }

            taskScheduler.Schedule(time);
        }
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        if (_multitenancySettings.Enabled)
        {
            var users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
            foreach (var user in users)
            {
                // Each tenant's own settings snapshot decides whether it gets a scheduler.
                if (_appSettings.GetSnapshot(SettingsScopes.User(user.UserId)).GetAutomaticCategoriesEnabled())
                {
                    this.CreateTaskSchedulerForTenant(tenantId: user.UserId);
                }
            }
        }
        else if (_appSettings.GetSnapshot().GetAutomaticCategoriesEnabled())
        {
            this.CreateTaskSchedulerForTenant(tenantId: NoTenantUserId);
        }
    }

    /// <summary>
    /// Creates and starts a task scheduler for the given tenant, and schedules the first run after a short delay.
    /// </summary>
    /// <param name="tenantId">The tenant id.</param>
    private void CreateTaskSchedulerForTenant(int tenantId)
    {
        lock (_syncRoot)
        {
            var taskScheduler = new AsyncTaskScheduler(ct => ProcessRequestsAsync(tenantId, ct));
            // Dictionary.Add throws if this tenant already has a scheduler, so this expects no
            // earlier entry for the id.
            _taskSchedulersByUsers.Add(key: tenantId, value: taskScheduler);
            // The first run is delayed by two minutes after start.
            taskScheduler.Schedule(TimeSpan.FromMinutes(2));
        }
    }

    /// <summary>
    /// The returned TimeSpan is the delay before the next run.
    /// </summary>
    private async Task<TimeSpan?> ProcessRequestsAsync(int userId, CancellationToken cancellationToken)
    {
        ServerUser? user = null;
        try
        {
            if (_multitenancySettings.Enabled)
            {
                user = await _userDatabase.GetUserAsync(userId, cancellationToken: cancellationToken).ConfigureAwait(false);
                if (user == null)
                {
                    // The tenant's user is gone, so its scheduler is removed and stopped, and null
                    // gives no next delay.
                    await RemoveSchedulerForTenantAsync(userId).ConfigureAwait(false);
                    return null;
                }

                // The assignment runs inside a user-context scope for this tenant, which the using
                // block disposes before the finally block.
                var tenantScope = await _userContextFactory.CreateAsync(user, cancellationToken).ConfigureAwait(false);
                using (_userContextScopeFactory.Create(tenantScope))
                {
                    await StartAutomaticAssignment(cancellationToken).ConfigureAwait(false);
                }
            }
            else
            {
                await StartAutomaticAssignment(cancellationToken).ConfigureAwait(false);
            }

            // A successful run is repeated one hour later.
            return TimeSpan.FromHours(1);
        }
        catch (OperationCanceledException e) when (e.CancellationToken == cancellationToken)
        {
            // Only cancellation of this run's own token ends quietly; other cancellations reach
            // the general handler below.
            return null;
        }
        catch (Exception e)
        {
            // Failures are logged and retried after one minute rather than ending the schedule.
            _logger.LogError(e, "Error processing requests");
            return TimeSpan.FromMinutes(1);
        }
        finally
        {
            // The finished notice is published here after success, error or cancellation, but in
            // multitenant mode only when a user was loaded.
            if (_multitenancySettings.Enabled)
            {
                if (user != null)
                {
                    // The scope from the try block is already disposed, so a fresh one is created
                    // for the notice, whether or not the run was cancelled.
                    var tenantScope = await _userContextFactory.CreateAsync(user, CancellationToken.None).ConfigureAwait(false);
                    using (_userContextScopeFactory.Create(tenantScope))
                    {
                        _updateRunningChangedObserver.OnNext(new(isRunning: false));
                    }
                }
            }
            else
            {
                _updateRunningChangedObserver.OnNext(new(isRunning: false));
            }
        }
    }

    private async Task StartAutomaticAssignment(CancellationToken cancellationToken)
    {
        // Observers learn a run started before the service is awaited; the matching false comes
        // from ProcessRequestsAsync's finally block.
        _updateRunningChangedObserver.OnNext(new(isRunning: true));
        await _categoriesAutomaticAssignmentService.StartAutomaticCategoriesAssignmentAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Stops and removes the task scheduler for the specified tenant.
    /// </summary>
    /// <param name="userId">The user id.</param>
    private async Task RemoveSchedulerForTenantAsync(int userId)
    {
        AsyncTaskScheduler? taskScheduler;
        lock (_syncRoot)
        {
            // Removal happens under the lock; taskScheduler is null if the tenant had none, making
            // the call a no-op.
            _taskSchedulersByUsers.Remove(userId, out taskScheduler);
        }

        if (taskScheduler != null)
        {
            await taskScheduler.StopAsync().ConfigureAwait(false);
        }
    }
    
    /// <summary>
    /// Picks the dictionary key for the caller: the current user's id in multitenant mode,
    /// otherwise NoTenantUserId.
    /// </summary>
    private int GetUserIdToUse() =>
        _multitenancySettings.Enabled
        ? _userAccessor.User.UserId
        : NoTenantUserId;
}
