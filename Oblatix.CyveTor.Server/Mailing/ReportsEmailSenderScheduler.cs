/*
 * Runs the e-mail report job on a timer and sends reports only at the quarter hours.
 * AsyncTaskScheduler calls SendMailAsync, which checks the local time from the TimeProvider and,
 * at a quarter-hour, runs ReportsEmailSender inside a scope from IScopedTaskRunner. SendMailAsync
 * returns one minute after a run, a skipped minute or a logged failure. It returns null only when
 * its own token is cancelled. Schedule and StopAsync pass straight through to the scheduler.
 */
using Oblatix.CyveTor.Server.Web.ScopedTasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Profiling;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Mailing;

public class ReportsEmailSenderScheduler
{
    private readonly IScopedTaskRunner _scopedTaskRunner;
    private readonly ILogger<ReportsEmailSenderScheduler> _logger;
    private readonly TimeProvider _timeProvider;
    private readonly AsyncTaskScheduler _taskScheduler;

    public ReportsEmailSenderScheduler(
        IScopedTaskRunner scopedTaskRunner, ILogger<ReportsEmailSenderScheduler> logger, TimeProvider timeProvider)
    {
        _scopedTaskRunner = scopedTaskRunner;
        _logger = logger;
        _timeProvider = timeProvider;
        _taskScheduler = new AsyncTaskScheduler(SendMailAsync);
    }

    public Task StopAsync() => _taskScheduler.StopAsync();

    public void Schedule(TimeSpan time) => _taskScheduler.Schedule(time);

    private async Task<TimeSpan?> SendMailAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Every quarter-hour minute is divisible by 15, including 0, so the job runs at
            // minutes 0, 15, 30 and 45. For example, it runs at 10:30 and does nothing at 10:31.
            var now = _timeProvider.GetLocalNow();
            //Only run on exact minutes. Pseudo cron :)
            if (now.Minute == 0 || now.Minute % 15 == 0)
            {
                using var _ = Profiler.NewTask(nameof(ReportsEmailSenderScheduler) + "." + nameof(SendMailAsync));
                // The sender is resolved inside a scope, so scoped dependencies are not kept
                // between runs.
                await _scopedTaskRunner.ExecuteAsync<ReportsEmailSender>(
                        async a => await a.SendMailsAsync(DateTime.UtcNow, cancellationToken),
                        cancellationToken)
                    .ConfigureAwait(false);
            }
            return TimeSpan.FromMinutes(1);
        }
        catch (OperationCanceledException e) when (e.CancellationToken == cancellationToken)
        {
            return null;
        }
        catch (Exception e)
        {
            // The error is logged and not rethrown, so a failed run still returns one minute.
            _logger.LogError(e, "Error sending e-mail reports");
        }

        return TimeSpan.FromMinutes(1);
    }
}
