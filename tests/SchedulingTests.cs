/*
 * Tests AsyncTaskScheduler and the startup-service runner. Scheduler runs are counted and
 * signalled through TaskCompletionSource objects. Each run returns the delay before the next one,
 * and the tests check stopping from inside a run, pausing, and surviving a run that throws. The
 * runner is given startup services that log their calls, and the test checks the state it reports
 * and the order in which it stops services.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Oblatix.CyveTor.Server.Hosting;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.StartupServices;

namespace CyveTor.Server.Tests;

public class SchedulingTests
{
    [Fact]
    public async Task SchedulerRunsAgainAfterTheReturnedDelayAndStopsFromInsideItsOwnRun()
    {
        var runs = 0;
        var stopped = new TaskCompletionSource();
        AsyncTaskScheduler scheduler = null!;
        // The scheduler is assigned before its first run, so the callback can call StopAsync on
        // itself.
        scheduler = new AsyncTaskScheduler(async _ =>
        {
            // Runs 1 and 2 ask for another run after 10 ms; run 3 stops the scheduler, so the
            // count should end at 3.
            if (++runs < 3) return TimeSpan.FromMilliseconds(10);
            await scheduler.StopAsync();
            stopped.SetResult();
            return TimeSpan.Zero;
        });

        scheduler.Schedule(TimeSpan.Zero);
        await stopped.Task.WaitAsync(TimeSpan.FromSeconds(5));
        // Gives a fourth run time to appear, so the assertion can catch a run after the stop.
        await Task.Delay(100);
        Assert.Equal(3, runs);
    }

    [Fact]
    public async Task SchedulerWaitsWhilePausedAndSurvivesAFailingRun()
    {
        var failed = new TaskCompletionSource();
        var ran = new TaskCompletionSource();
        var runs = 0;
        var scheduler = new AsyncTaskScheduler(_ =>
        {
            // The first run throws, and the scheduler must still run a later call.
            if (++runs == 1)
            {
                failed.SetResult();
                throw new InvalidOperationException("fails");
            }
            ran.SetResult();
            return Task.FromResult<TimeSpan?>(null);
        });

        scheduler.Schedule(TimeSpan.Zero);
        await failed.Task.WaitAsync(TimeSpan.FromSeconds(5));
        // While the pause handle is alive, a scheduled run must not start; disposing the handle
        // lets it run.
        var pause = await scheduler.PauseAsync();
        scheduler.Schedule(TimeSpan.Zero);
        await Task.Delay(100);
        Assert.False(ran.Task.IsCompleted);
        pause.Dispose();
        await ran.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal(2, runs);
    }

    [Fact]
    public async Task RunnerReportsFailedWhenAStartupServiceThrowsAndStopsTheRunningOnesInReverse()
    {
        var log = new List<string>();
        // The services return Success, Stopped, Started, and throw (d) when started. Together they
        // cover every start outcome, with the throw causing Failed.
        var controller = new StartupServiceController(
            [new Service("a", StartupServiceStartResult.Success, log), new Service("b", StartupServiceStartResult.Stopped, log),
             new Service("c", StartupServiceStartResult.Started, log), new Service("d", null, log)],
            NullLogger<StartupServiceController>.Instance);
        var state = new StartupServicesStateAccessor();
        var runner = new StartupServicesRunner(controller, state, NullLogger<StartupServicesRunner>.Instance);

        await runner.StartAsync(CancellationToken.None);
        // Polls for up to 250 × 20 ms = 5 s while the runner is still starting in the background.
        for (var i = 0; i < 250 && state.State == StartupServicesState.Starting; i++) await Task.Delay(20);
        Assert.Equal(StartupServicesState.Failed, state.State);

        await runner.StopAsync(CancellationToken.None);
        // Only a and c are stopped, in reverse start order. b reported Stopped, and d's start
        // threw. c's StopAsync throws, yet a is still stopped and the final state is Stopped.
        Assert.Equal(["start a", "start b", "start c", "start d", "stop c", "stop a"], log);
        Assert.Equal(StartupServicesState.Stopped, state.State);
    }

    /// <summary>
    /// Logs each call. A null result makes StartAsync throw, and the service named "c" throws from
    /// StopAsync.
    /// </summary>
    private sealed class Service(string name, StartupServiceStartResult? result, List<string> log) : IStartupService
    {
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            log.Add("start " + name);
            return result is { } r ? Task.FromResult(r) : throw new InvalidOperationException(name);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            log.Add("stop " + name);
            return name == "c" ? throw new InvalidOperationException(name) : Task.CompletedTask;
        }
    }
}
