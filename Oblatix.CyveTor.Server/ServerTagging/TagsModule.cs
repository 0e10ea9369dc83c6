/*
 * Autofac module that registers the tag, group, tag editor, approved-tag and recent-tag services,
 * each as one shared instance for the whole container.
 */
using Autofac;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;
using Oblatix.CyveTor.Server.ServerTagging.Validation;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TagEditor;
using Oblatix.CyveTor.Shared.Tagging;

namespace Oblatix.CyveTor.Server.ServerTagging;

/// <summary>
/// The tag editor and the add-tag dialog's services.
/// </summary>
public class TagsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<TagService>().SingleInstance();
        builder.RegisterType<GroupService>().SingleInstance();
        builder.RegisterType<TagEditorService>().SingleInstance();
        // The tag editor's long update runner is a single instance too, so every caller shares the
        // same one.
        builder.RegisterType<TagEditorLongUpdateTaskRunner>().SingleInstance();
        builder.RegisterType<ApprovedTagsService>().SingleInstance();
        builder.RegisterType<RecentTagsReader>().SingleInstance();
    }
}
