using Autofac;

namespace Oblatix.CyveTor.Server.TagCombinationLists;

public class TagCombinationListsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Services are per lifetime scope, while the scheduler, watcher and cache are single
        // instances shared across scopes, so they keep state between requests.
        builder.RegisterType<TagCombinationListService>().InstancePerLifetimeScope();
        builder.RegisterType<TagCombinationListFileUpdater>().InstancePerLifetimeScope();
        builder.RegisterType<TagCombinationListFileUpdateScheduler>().SingleInstance();
        builder.RegisterType<TagCombinationListFileWatcher>().SingleInstance();
        builder.RegisterType<TagCombinationListCache>().SingleInstance();
    }
}
