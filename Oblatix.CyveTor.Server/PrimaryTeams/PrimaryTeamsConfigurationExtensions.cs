using Autofac;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.PrimaryTeams;

public static class PrimaryTeamsConfigurationExtensions
{
    /// <summary>
    /// All are singletons, so the startup service and the observer share one scheduler.
    /// </summary>
    public static ContainerBuilder RegisterPrimaryTeams(this ContainerBuilder builder)
    {
        builder.RegisterType<PrimaryTeamSavedObserver>()
            .SingleInstance();
        builder.RegisterType<PrimaryTeamUpdater>()
            .SingleInstance();
        builder.RegisterType<PrimaryTeamUpdaterScheduler>()
            .SingleInstance();
        builder.RegisterType<PrimaryTeamsStartupService>().As<IStartupService>()
            .SingleInstance();

        return builder;
    }
}
