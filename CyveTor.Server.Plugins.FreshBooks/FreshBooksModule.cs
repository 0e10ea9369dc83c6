/*
 * Registers the FreshBooks services as single shared instances and adds three timed jobs. Each job
 * is a FreshBooksScheduler registered as an IPluginScheduler, wrapping a method of a shared
 * service together with its interval. The jobs are the daily reload of FreshBooks services as
 * tags, the hourly merge of those changed in the last hour, and the hourly sync.
 */
using Autofac;
using CyveTor.Server.Plugins.FreshBooks.Authentication;
using CyveTor.Server.Plugins.FreshBooks.DataAccess;
using CyveTor.Server.Plugins.FreshBooks.Reporting;
using CyveTor.Server.Plugins.FreshBooks.Reporting.Database;
using CyveTor.Server.Plugins.FreshBooks.Settings;
using CyveTor.Server.Plugins.FreshBooks.Sync;
using CyveTor.Server.Plugins.FreshBooks.Sync.TagDaySummaries;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.Plugins.Scheduler;

namespace CyveTor.Server.Plugins.FreshBooks;

/// <summary>
/// The FreshBooks plug-in: its services, its configuration card and its timed jobs (the projects
/// reloaded as tags daily, those changed in the last hour merged in hourly, the sync hourly).
/// </summary>
public class FreshBooksModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<FreshBooksHttpClient>().SingleInstance();
        builder.RegisterType<AuthenticationService>().SingleInstance();
        builder.RegisterType<DataProvider>().SingleInstance();
        builder.RegisterType<FreshBooksTagCombinationsUpdater>().SingleInstance();
        builder.RegisterType<TagDaySummaryReader>().SingleInstance();
        builder.RegisterType<FreshBooksSyncReportDatabase>().SingleInstance();
        builder.RegisterType<SyncReportService>().SingleInstance();
        builder.RegisterType<SyncService>().SingleInstance();
        // Only the administrator's configuration card is provided; no per-user connection card is
        // registered.
        builder.RegisterType<ConnectionProvider>().As<IConnectionConfigurationProvider>().SingleInstance();
        RegisterScheduler(builder, c => c.Resolve<FreshBooksTagCombinationsUpdater>().UpdateFreshBooksServicesAsync, TimeSpan.FromDays(1));
        RegisterScheduler(builder, c => c.Resolve<FreshBooksTagCombinationsUpdater>().UpdateFreshBooksServicesForLastHourAsync, TimeSpan.FromHours(1));
        RegisterScheduler(builder, c => c.Resolve<SyncService>().SyncAsync, TimeSpan.FromHours(1));
    }

    /// <summary>
    /// The job factory runs when the scheduler is resolved. It turns the resolved service's method
    /// into the delegate that the scheduler calls with a cancellation token.
    /// </summary>
    private static void RegisterScheduler(ContainerBuilder builder, Func<IComponentContext, Func<CancellationToken, Task>> job, TimeSpan interval)
        => builder.Register(c => new FreshBooksScheduler(job(c), interval, c.Resolve<ILogger<FreshBooksScheduler>>())).As<IPluginScheduler>().SingleInstance();
}
