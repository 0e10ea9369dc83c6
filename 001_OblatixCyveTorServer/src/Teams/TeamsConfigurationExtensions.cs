using Autofac;
using Oblatix.CyveTor.Server.Teams.ExternalSources;
using Oblatix.CyveTor.Server.Teams.ExternalSources.ActiveDirectory;

namespace Oblatix.CyveTor.Server.Teams;
public static class TeamsConfigurationExtensions
{
    /// <summary>
    /// Every team service is a single instance, so schedulers and observers keep their state for
    /// the life of the container.
    /// </summary>
    public static ContainerBuilder RegisterTeams( this ContainerBuilder builder )
    {
        builder.RegisterType<TeamGarbageCollector>().SingleInstance();
        builder.RegisterType<TeamGarbageCollectorScheduler>().SingleInstance();
        builder.RegisterType<TeamGarbageCollectorTeamSavedObserver>().SingleInstance();
        builder.RegisterType<TeamMembersChecker>().SingleInstance();
        builder.RegisterType<TeamSourceRegistry>().SingleInstance();
        builder.RegisterType<ExternalSourceTeamRefreshScheduler>().SingleInstance();
        builder.RegisterType<ExternalSourceTeamRefreshService>().SingleInstance();
        builder.RegisterType<ActiveDirectoryExternalSourceTeamReader>().SingleInstance();
        builder.RegisterType<ExternalSourceTeamUserSavedObserver>().SingleInstance();
        return builder;
    }
}
