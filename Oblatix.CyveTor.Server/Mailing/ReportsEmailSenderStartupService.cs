/*
 * Hooks the report scheduler into application startup and shutdown. StartAsync passes a one-minute
 * span to Schedule and always reports success, and StopAsync stops the scheduler.
 */
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.Mailing;

public class ReportsEmailSenderStartupService : IStartupService
{
    private readonly ReportsEmailSenderScheduler _reportsEmailSenderScheduler;

    public ReportsEmailSenderStartupService(ReportsEmailSenderScheduler reportsEmailSenderScheduler)
    {
        _reportsEmailSenderScheduler = reportsEmailSenderScheduler;
    }

    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        _reportsEmailSenderScheduler.Schedule(TimeSpan.FromMinutes(1));
        return Task.FromResult(StartupServiceStartResult.Success);
    }

    public Task StopAsync(CancellationToken cancellationToken) => _reportsEmailSenderScheduler.StopAsync();
}
