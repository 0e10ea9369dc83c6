/*
 * Registers the team services in an Autofac container: team garbage collection with its scheduler
 * and save observer, member checking, a source registry, and refreshing teams from external
 * sources through an Active Directory reader. Two startup services are exposed as IStartupService,
 * and resource name providers are found by scanning an assembly.
 */
using System.Reflection;
using Autofac;
using Oblatix.CyveTor.Server.Storage.StorageLocations;
using Oblatix.CyveTor.Server.Teams.ExternalSources;
using Oblatix.CyveTor.Server.Teams.ExternalSources.ActiveDirectory;
using Oblatix.CyveTor.Shared.StartupServices;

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
        // Code that asks for IExternalSourceTeamReader gets the Active Directory reader.
        builder.RegisterType<ActiveDirectoryExternalSourceTeamReader>().As<IExternalSourceTeamReader>().SingleInstance();
        builder.RegisterType<ExternalSourceTeamUserSavedObserver>().SingleInstance();
        // Autofac keeps both IStartupService registrations, so resolving
        // IEnumerable<IStartupService> yields both, while resolving one alone yields the one
        // registered last.
        builder.RegisterType<ExternalSourceTeamRefreshStartupService>().As<IStartupService>().SingleInstance();
        builder.RegisterType<TeamsStartupService>().As<IStartupService>().SingleInstance();
        // Each [ServiceProvider] class is the name provider of its resource type.
        builder.RegisterAssemblyTypes(typeof(TeamResourceNameProvider).Assembly).Where(a => a.IsDefined(typeof(ServiceProviderAttribute)))
            .Keyed<IResourceNameProvider>(a => a.GetCustomAttribute<ServiceProviderAttribute>()!.ResourceType).SingleInstance();
        // Returns the same builder so calls can be chained.
        return builder;
    }
}
