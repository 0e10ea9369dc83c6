/*
 * Registers the Scoro plug-in's services with Autofac, each as one shared instance. It also
 * exposes the plug-in's scheduler and cards through the server's plug-in interfaces.
 */
using Autofac;
using CyveTor.Server.Plugins.Scoro.DataAccess;
using CyveTor.Server.Plugins.Scoro.Reporting;
using CyveTor.Server.Plugins.Scoro.Reporting.Database;
using CyveTor.Server.Plugins.Scoro.Settings;
using CyveTor.Server.Plugins.Scoro.Sync;
using CyveTor.Server.Plugins.Scoro.Sync.TagDaySummaries;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.Plugins.Scheduler;

namespace CyveTor.Server.Plugins.Scoro;

/// <summary>
/// The Scoro plug-in: its services, its cards and its hourly refresh and sync.
/// </summary>
public class ScoroPlugin : Module
{
    /// <summary>
    /// Plug-in id, passed for example to the starting-tags validator.
    /// </summary>
    public const string Id = "scoro";
    public const string IconName = "scoro";

    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<DataAccessApi>().SingleInstance();
        builder.RegisterType<DataProvider>().SingleInstance();
        builder.RegisterType<ScoroTagCombinationsUpdater>().SingleInstance();
        builder.RegisterType<TagDaySummaryReader>().SingleInstance();
        // Having one shared instance also means one save lock for all report writes.
        builder.RegisterType<ScoroSyncReportDatabase>().SingleInstance();
        builder.RegisterType<SyncReportService>().SingleInstance();
        builder.RegisterType<SyncService>().SingleInstance();
        builder.RegisterType<ScoroScheduler>().As<IPluginScheduler>().SingleInstance();
        // The same instance serves both the user's cards and the administrator's configuration
        // card.
        builder.RegisterType<ConnectionProvider>().As<IConnectionProvider>().As<IConnectionConfigurationProvider>().SingleInstance();
    }
}
