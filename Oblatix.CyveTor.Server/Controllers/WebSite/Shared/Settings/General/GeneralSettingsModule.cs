/*
 * Registers two services with one instance per lifetime scope, which is shared within that scope,
 * such as a request.
 */
using Autofac;
using Oblatix.CyveTor.Server.Timelines;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Settings.General;

public class GeneralSettingsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<TimelineServiceHelper>().InstancePerLifetimeScope();
        builder.RegisterType<GeneralSettingsControllerService>().InstancePerLifetimeScope();
    }
}
