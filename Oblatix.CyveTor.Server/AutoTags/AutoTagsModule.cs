using Autofac;
using Oblatix.CyveTor.Server.Reporting.Activities;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Shared.CyveTorGrammar.QueryEvaluation;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroups;

namespace Oblatix.CyveTor.Server.AutoTags;

/// <summary>
/// The auto-tag timelines' settings and the engine that computes their activities, and the group
/// report their rules pick groups from.
/// </summary>
public class AutoTagsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ServerAutoTagTimelineService>().SingleInstance();
        builder.RegisterType<QueryEvaluationService>().As<IQueryEvaluationService>().SingleInstance();
        builder.RegisterType<AutoTagDependedTimelineActivityReader>().SingleInstance();
        builder.RegisterType<AutoTagActivityReader>().SingleInstance();
        builder.RegisterType<TopGroupsReports>().SingleInstance();
    }
}
