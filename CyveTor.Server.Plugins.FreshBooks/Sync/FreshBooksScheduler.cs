using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Server.Plugins.Scheduler;
using Oblatix.CyveTor.Shared;

namespace CyveTor.Server.Plugins.FreshBooks.Sync;

/// <summary>
/// Runs one of the plug-in's timed jobs each interval once the server has started; a failed run is
/// logged and the next one still comes.
/// </summary>
public class FreshBooksScheduler : IPluginScheduler
{
    private readonly AsyncTaskScheduler _scheduler;
    private readonly TimeSpan _interval;

    public FreshBooksScheduler(Func<CancellationToken, Task> job, TimeSpan interval, ILogger<FreshBooksScheduler> logger)
    {
        _interval = interval;
        _scheduler = new AsyncTaskScheduler(async cancellationToken =>
        {
            try
            {
                await job(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
            {
                logger.LogError(ex, "FreshBooks job failed.");
            }

            return interval;
        });
    }

    public void Schedule() => _scheduler.Schedule(_interval);

    public Task Stop() => _scheduler.StopAsync();
}
