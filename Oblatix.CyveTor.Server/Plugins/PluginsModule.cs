/*
 * Registers the plugin subsystem's services with Autofac, nearly all as single shared instances.
 */
using Autofac;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.Plugins.Scheduler;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.Plugins.TagSources;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;
using Oblatix.CyveTor.Shared.StartupServices;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Infrastructure;

namespace Oblatix.CyveTor.Server.Plugins;

public class PluginsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<PluginManager>().SingleInstance();
        // Without SingleInstance, Autofac builds a new PluginLoadService on each resolve.
        builder.RegisterType<PluginLoadService>();
        builder.RegisterType<PluginStaticFileRootProvider>().SingleInstance();
        builder.RegisterType<PluginFileProvider>().SingleInstance();
        // Registered both as IActionDescriptorChangeProvider and as itself, so MVC and code
        // calling NotifyChanged share the same singleton and its token.
        builder.RegisterType<PluginActionDescriptorChangeProvider>().As<IActionDescriptorChangeProvider>().AsSelf().SingleInstance();
        builder.RegisterType<ConnectionRegistry>().SingleInstance();
        builder.RegisterType<StartingTagsValidator>().SingleInstance();
        builder.RegisterType<TagSourceRegistry>().SingleInstance();
        builder.RegisterType<TagSourceService>().SingleInstance();
        // The same instance also serves as an IStartupService.
        builder.RegisterType<PluginSchedulerRegistry>().AsSelf().As<IStartupService>().SingleInstance();
        // One TagCombinationListDatabase instance serves both IDocumentDatabase consumers and
        // direct requests for the type.
        builder.RegisterType<TagCombinationListDatabase>().As<IDocumentDatabase>().AsSelf().SingleInstance();
        builder.RegisterType<TagCombinationPluginStoreObserver>().SingleInstance();
        builder.RegisterType<PluginControllerActivator>().As<IControllerActivator>().SingleInstance();
        // PluginFileProvider reads the request path base through this accessor.
        builder.RegisterType<HttpContextAccessor>().As<IHttpContextAccessor>().SingleInstance();
        builder.RegisterType<PluginSecretProtector>().As<IPluginSecretProtector>().SingleInstance();
        builder.RegisterType<LongRunningTaskRunner>().SingleInstance();
    }
}
