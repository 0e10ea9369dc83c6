/*
 * Runs the automatic work-free-day refresh through an AsyncTaskScheduler, whose callback returns
 * the delay before its next run. A successful refresh asks for the next run in 20 days, a failure
 * is logged and retried after one minute, and cancellation by the passed token returns null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.WorkFreeDays;

public class WorkFreeDaysAutomaticLoadScheduler
{
    private readonly WorkFreeDaysAutomaticLoadService _workFreeDaysAutomaticLoadService;
    private readonly ILogger<WorkFreeDaysAutomaticLoadScheduler> _logger;
    private readonly AsyncTaskScheduler _taskScheduler;

    public WorkFreeDaysAutomaticLoadScheduler(
        WorkFreeDaysAutomaticLoadService workFreeDaysAutomaticLoadService,
        ILogger<WorkFreeDaysAutomaticLoadScheduler> logger)
    {
        _workFreeDaysAutomaticLoadService = workFreeDaysAutomaticLoadService;
        _logger = logger;
        _taskScheduler = new AsyncTaskScheduler(ProcessRequestsAsync);
    }

    public Task StopAsync()
    {
        return _taskScheduler.StopAsync();
    }

    public void Schedule(TimeSpan time)
    {
        _taskScheduler.Schedule(time);
    }

    private async Task<TimeSpan?> ProcessRequestsAsync(CancellationToken cancellationToken)
    {
        try
        {
            await _workFreeDaysAutomaticLoadService.StartRefreshingWorkFreeDaysAsync(cancellationToken).ConfigureAwait(false);
            return TimeSpan.FromDays(20);
        }
        catch (OperationCanceledException ex) when (ex.CancellationToken == cancellationToken)
        {
            // Cancelled - exit
            return null;
        }
        catch (Exception ex)
        {
            // An OperationCanceledException tied to a different token is not caught by the filter
            // above and lands here, so it is also retried after a minute.
            _logger.LogError(ex, "Error processing requests");
            return TimeSpan.FromMinutes(1);
        }
    }
}
