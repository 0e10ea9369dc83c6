using Autofac;

namespace Oblatix.CyveTor.Server.PrimaryTeams;

public static class PrimaryTeamsConfigurationExtensions
{
    /// <summary>
    /// All three are singletons, so the startup service and the observer share one scheduler.
    /// </summary>
    public static ContainerBuilder RegisterPrimaryTeams(this ContainerBuilder builder)
    {
        builder.RegisterType<PrimaryTeamSavedObserver>()
            .SingleInstance();
        builder.RegisterType<PrimaryTeamUpdater>()
            .SingleInstance();
        builder.RegisterType<PrimaryTeamUpdaterScheduler>()
            .SingleInstance();

        return builder;
    }
}
