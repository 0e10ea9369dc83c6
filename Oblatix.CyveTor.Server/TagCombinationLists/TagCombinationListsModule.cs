/*
 * Registers the tag combination list components with Autofac: the service and file updater per
 * lifetime scope, the scheduler, watcher, cache and startup service as single instances. The
 * settings-changed subject is one shared instance exposed as both observable and observer, so
 * messages pushed through the observer reach its subscribers.
 */
using System.Reactive.Subjects;
using Autofac;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.TagCombinationLists;

public class TagCombinationListsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<TagCombinationListService>().InstancePerLifetimeScope();
        builder.RegisterType<TagCombinationListFileUpdater>().InstancePerLifetimeScope();
        builder.RegisterType<TagCombinationListFileUpdateScheduler>().SingleInstance();
        builder.RegisterType<TagCombinationListFileWatcher>().SingleInstance();
        builder.RegisterType<TagCombinationListCache>().SingleInstance();
        builder.RegisterType<TagCombinationListStartupService>().As<IStartupService>().SingleInstance();
        builder.RegisterType<Subject<TagCombinationListSourceSettingsChanged>>().As<IObservable<TagCombinationListSourceSettingsChanged>>()
            .As<IObserver<TagCombinationListSourceSettingsChanged>>().SingleInstance();
    }
}
