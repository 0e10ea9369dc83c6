/*
 * Runs user clean-up as a startup service. Starting schedules the first run one minute later. Each
 * run removes deleted users' remaining references, then expired password resets, and asks for the
 * next run in one day. Stopping stops the scheduler.
 */
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.Users;

/// <summary>
/// Once a minute after start, then daily: removes what still refers to users marked as deleted,
/// and the password reset secrets older than a day.
/// </summary>
public class UserCleanupStartupService : IStartupService
{
    private readonly UserService _userService;
    private readonly ILogger<UserCleanupStartupService> _logger;
    private readonly AsyncTaskScheduler _taskScheduler;

    public UserCleanupStartupService(UserService userService, ILogger<UserCleanupStartupService> logger)
    {
        _userService = userService;
        _logger = logger;
        _taskScheduler = new AsyncTaskScheduler(CleanUpAsync);
    }

    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        _taskScheduler.Schedule(TimeSpan.FromMinutes(1));
        return Task.FromResult(StartupServiceStartResult.Success);
    }

    public Task StopAsync(CancellationToken cancellationToken) => _taskScheduler.StopAsync();

    /// <summary>
    /// If reference removal throws, the password reset step is skipped for that run. Failures other
    /// than cancellation are logged, and a one-day delay is still returned.
    /// </summary>
    private async Task<TimeSpan?> CleanUpAsync(CancellationToken cancellationToken)
    {
        try
        {
            await _userService.RemoveAllDeletedUserReferences(cancellationToken).ConfigureAwait(false);
            await _userService.RemoveAllExpiredPasswordResetsAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _logger.LogError(e, "User clean-up failed.");
        }
        return TimeSpan.FromDays(1);
    }
}
