/*
 * Registers the Jira plug-in's classes in its Autofac module and gives the plug-in id and icon
 * name. Every class is a single instance, so state such as ServerAuthenticationService's token
 * cache and lock is shared by all requests.
 */
using Autofac;
using CyveTor.Server.Plugins.Jira.Authentication;
using CyveTor.Server.Plugins.Jira.DataAccess;
using CyveTor.Server.Plugins.Jira.Reporting;
using CyveTor.Server.Plugins.Jira.Reporting.Database;
using CyveTor.Server.Plugins.Jira.Settings;
using CyveTor.Server.Plugins.Jira.Sync;
using CyveTor.Server.Plugins.Jira.Sync.SyncedTimeEntries;
using CyveTor.Server.Plugins.Jira.Sync.TagDaySummaries;
using CyveTor.Server.Plugins.Jira.Sync.Update;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.Plugins.Scheduler;

namespace CyveTor.Server.Plugins.Jira;

/// <summary>
/// The Jira plug-in: its id and icon, and the module registering its classes in the plug-in's
/// own scope; the connection provider gives its cards, the sync scheduler its timed sync.
/// </summary>
public class JiraPlugin : Module
{
    public const string Id = "jira";
    public const string IconName = "jira";

    protected override void Load(ContainerBuilder builder)
    {
        // Each type is resolved only as itself.
        foreach (var type in new[]
                 {
                     typeof(SettingsService), typeof(DataProvider), typeof(DataAccessApiSender), typeof(CloudDataAccessApi), typeof(ServerDataAccessApi),
                     typeof(AuthenticationSessionService), typeof(ServerAuthenticationService), typeof(JiraOAuthClient), typeof(JiraTagCombinationsUpdater),
                     typeof(SyncService), typeof(TagDaySummaryReader), typeof(JiraSyncedTimeEntriesProvider), typeof(JiraCloudUpdater),
                     typeof(JiraServerUpdater), typeof(SyncReportService), typeof(JiraSyncReportDatabase)
                 })
            builder.RegisterType(type).SingleInstance();
        // One ConnectionProvider instance serves both connection interfaces.
        builder.RegisterType<ConnectionProvider>().As<IConnectionProvider>().As<IConnectionConfigurationProvider>().SingleInstance();
        // Also registered as itself, because JiraController injects SyncScheduler directly.
        builder.RegisterType<SyncScheduler>().AsSelf().As<IPluginScheduler>().SingleInstance();
    }
}
