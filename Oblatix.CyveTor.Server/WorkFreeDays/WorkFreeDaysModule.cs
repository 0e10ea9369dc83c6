using Autofac;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.WorkFreeDays;

public class WorkFreeDaysModule : Module
{
    /// <summary>
    /// All services are singletons, so they must not hold per-tenant state; tenant selection
    /// happens through context scopes at call time.
    /// </summary>
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<WorkFreeDaysHttpClient>()
            .SingleInstance();
        builder.RegisterType<WorkFreeDaysService>()
            .SingleInstance();
        builder.RegisterType<WorkFreeDaysAutomaticLoadScheduler>()
            .SingleInstance();
        builder.RegisterType<WorkFreeDaysAutomaticLoadService>()
            .SingleInstance();
        builder.RegisterType<WorkFreeDaysStartupService>().As<IStartupService>()
            .SingleInstance();
    }
}
