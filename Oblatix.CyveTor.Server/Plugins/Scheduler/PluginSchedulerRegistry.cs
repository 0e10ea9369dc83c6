/*
 * Collects plug-in schedulers and runs them as a startup service. Adds and the start loop share
 * the list's lock, so a scheduler added while starting is either scheduled in that pass or added
 * after it. Starting always reports success.
 */
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.Plugins.Scheduler;

/// <summary>
/// The loaded plug-ins' schedulers: scheduled when the startup services start, stopped with them.
/// </summary>
public class PluginSchedulerRegistry : IStartupService
{
    private readonly List<IPluginScheduler> _schedulers = [];

    public void Add(IEnumerable<IPluginScheduler> schedulers)
    {
        lock (_schedulers) _schedulers.AddRange(schedulers);
    }

    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        // Schedule is called while the lock is held, so it should not block for long.
        lock (_schedulers)
            foreach (var scheduler in _schedulers)
                scheduler.Schedule();
        return Task.FromResult(StartupServiceStartResult.Started);
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        IPluginScheduler[] schedulers;
        // Copies the list under the lock and then awaits each Stop outside it, because C# allows
        // no await inside a lock. The schedulers are stopped one at a time, in the order they were
        // added.
        lock (_schedulers) schedulers = [.. _schedulers];
        foreach (var scheduler in schedulers)
            await scheduler.Stop().ConfigureAwait(false);
    }
}
