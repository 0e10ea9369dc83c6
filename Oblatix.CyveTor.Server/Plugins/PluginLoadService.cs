using System.Runtime.Loader;
using Autofac;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Oblatix.CyveTor.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.Plugins.Scheduler;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.Plugins.TagSources;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

namespace Oblatix.CyveTor.Server.Plugins;

/// <summary>
/// Loads each enabled plug-in: its assembly, a service provider of its own (a lifetime scope of the
/// server's, holding its connection URLs, its tag combination store and the registrations of the
/// Autofac modules in its assembly), its controllers; then hands its connection providers, tag
/// combinations and schedulers to the registries and tells MVC its actions changed.
/// </summary>
public class PluginLoadService(PluginManager pluginManager, ILifetimeScope lifetimeScope, ApplicationPartManager applicationPartManager,
    PluginActionDescriptorChangeProvider actionDescriptorChangeProvider, ConnectionRegistry connectionRegistry,
    TagSourceRegistry tagSourceRegistry, PluginSchedulerRegistry pluginSchedulerRegistry, ILogger<PluginLoadService> logger)
{
    public void LoadPlugins()
    {
        foreach (var plugin in pluginManager.GetInstalledPlugins().Where(a => a.State == PluginState.Enabled && !pluginManager.IsLoaded(a.Spec.Id)))
        {
            var pluginId = plugin.Spec.Id;
            var assembly = AssemblyLoadContext.Default.LoadFromAssemblyPath(Path.GetFullPath(plugin.Spec.Assembly, plugin.RootDir));
            var services = lifetimeScope.BeginLifetimeScope(pluginId, builder =>
            {
                builder.RegisterInstance(new ConnectionUrls(pluginId));
                builder.RegisterType<TagCombinationStore>().WithParameter("pluginId", pluginId).AsSelf().As<ITagCombinationStore>().SingleInstance();
                builder.RegisterType<TagCombinationsCache>().SingleInstance();
                builder.RegisterAssemblyModules(assembly);
            });
            lifetimeScope.Disposer.AddInstanceForDisposal(services);
            pluginManager.SetLoaded(pluginId, assembly, services);
            applicationPartManager.ApplicationParts.Add(new AssemblyPart(assembly));

            connectionRegistry.Add(services.Resolve<IEnumerable<IConnectionProvider>>(), services.Resolve<IEnumerable<IConnectionConfigurationProvider>>());
            tagSourceRegistry.Add(pluginId, services.Resolve<TagCombinationsCache>());
            pluginSchedulerRegistry.Add(services.Resolve<IEnumerable<IPluginScheduler>>());
            logger.LogInformation("Plug-in {PluginId} ({Name}) loaded from {Assembly}", pluginId, plugin.Spec.Name, assembly.Location);
        }

        actionDescriptorChangeProvider.NotifyChanged();
    }
}
