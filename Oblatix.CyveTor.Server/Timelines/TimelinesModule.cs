/*
 * Registers the timeline services with Autofac. Most are single instances shared by the whole
 * container. The analytics service and the two timelines page helpers get one instance per
 * lifetime scope. A few are exposed only through an interface.
 */
using Autofac;
using Oblatix.CyveTor.Server.Controllers.Api;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines.ViewProperties;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Personal.DayView;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared;
using Oblatix.CyveTor.Server.ProductivityAndCategories;
using Oblatix.CyveTor.Server.Reporting.Activities;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Searching;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.Timelines.Locking;

namespace Oblatix.CyveTor.Server.Timelines;

/// <summary>
/// The timelines' writers and readers, and what the timeline pages show of them.
/// </summary>
public class TimelinesModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<TimelineLockService>().SingleInstance();
        builder.RegisterType<ActivityService>().SingleInstance();
        builder.RegisterType<TagImportService>().SingleInstance();
        builder.RegisterType<ServerTagTimelineService>().SingleInstance();
        // This is registered only as IActivityReader, so resolving the concrete ActivityReader
        // fails; the same holds for TimelineViewPropertiesReader below.
        builder.RegisterType<ActivityReader>().As<IActivityReader>().SingleInstance();
        builder.RegisterType<ActivitySearcher>().SingleInstance();
        builder.RegisterType<ReportService>().SingleInstance();
        builder.RegisterType<TimelineFilterFactory>().SingleInstance();
        builder.RegisterType<TagEditingUserHelper>().SingleInstance();
        builder.RegisterType<TimelineViewPropertiesReader>().As<ITimelineViewPropertiesReader>().SingleInstance();
        builder.RegisterType<ProductivityAssignmentsReader>().SingleInstance();
        // These three get one instance per lifetime scope, such as each request's scope. A single
        // instance that depended on them would capture the root scope's instance instead.
        builder.RegisterType<AnalyticsService>().InstancePerLifetimeScope();
        builder.RegisterType<TimelinesHandlerHelper>().InstancePerLifetimeScope();
        builder.RegisterType<TimelinesViewHelper>().InstancePerLifetimeScope();
    }
}
