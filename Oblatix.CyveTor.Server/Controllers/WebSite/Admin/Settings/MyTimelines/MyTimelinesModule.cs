/*
 * Registers the timeline merge service with Autofac as one shared instance per lifetime scope.
 */
using Autofac;
using Module = Autofac.Module;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

public class MyTimelinesModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<MyTimelinesControllerService>().InstancePerLifetimeScope();
    }
}
