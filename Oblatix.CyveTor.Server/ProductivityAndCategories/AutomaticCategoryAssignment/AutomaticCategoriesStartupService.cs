using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment;

/// <summary>
/// Starts telling clients whether an automatic category assignment runs, then the assignment
/// timers of the tenants that have it on; stops the timers.
/// </summary>
public class AutomaticCategoriesStartupService(CategoriesAutomaticAssignmentScheduler scheduler, AutomaticCategoriesUpdateRunningProvider runningProvider) : IStartupService
{
    public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        runningProvider.Start();
        await scheduler.StartAsync(cancellationToken).ConfigureAwait(false);
        return StartupServiceStartResult.Success;
    }

    public Task StopAsync(CancellationToken cancellationToken) => scheduler.StopAsync();
}
