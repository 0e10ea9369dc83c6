/*
 * Registers the automatic category assignment services and the categories timeline reader in the
 * Autofac container. All services are single instances, so the assignment service's lock and the
 * running-state subject are shared by every user.
 */
using System.Reactive.Subjects;
using Autofac;
using Oblatix.CyveTor.Server.ClientEvents;
using Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories;

/// <summary>
/// Automatic category assignment with its timers and running state, and the categories timelines'
/// reader.
/// </summary>
public class ProductivityAndCategoriesModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ClientEventSender>().SingleInstance();
        // One subject is exposed both as an observable and as an observer. What one service
        // publishes about the running state reaches every subscriber.
        builder.Register(_ => new Subject<AutomaticCategoriesUpdateRunningChanged>())
            .As<IObservable<AutomaticCategoriesUpdateRunningChanged>>().As<IObserver<AutomaticCategoriesUpdateRunningChanged>>().SingleInstance();
        builder.RegisterType<CategoriesAutomaticAssignmentService>().SingleInstance();
        builder.RegisterType<CategoriesAutomaticAssignmentScheduler>().SingleInstance();
        builder.RegisterType<AutomaticCategoriesUpdateRunningProvider>().SingleInstance();
        // Registered as a startup service, so it takes part in the startup services' start and
        // stop.
        builder.RegisterType<AutomaticCategoriesStartupService>().As<IStartupService>().SingleInstance();
        // Every resolved IActivityReader is wrapped by CategoriesActivityReader. Consumers can
        // therefore request category timeline keys like any other.
        builder.RegisterDecorator<CategoriesActivityReader, IActivityReader>();
    }
}
