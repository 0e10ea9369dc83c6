/*
 * Autofac module that registers the work-time report services. It only registers the types; their
 * constructor dependencies are resolved from other registrations in the same container.
 */
using Autofac;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Overtime;
using Oblatix.CyveTor.Server.DataExport;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.ActiveUsers;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries;

/// <summary>
/// The work-time reports: day work summaries, attendance, overtime and their exports.
/// </summary>
public class WorkTimeReportsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // SingleInstance means one shared instance for the whole container.
        builder.RegisterType<DayWorkSummaryReader>().SingleInstance();
        builder.RegisterType<ActiveUserReader>().SingleInstance();
        builder.RegisterType<FileDataExportService>().SingleInstance();
        // InstancePerLifetimeScope means one instance per lifetime scope, shared by everything
        // resolved within that scope.
        builder.RegisterType<GroupDayWorkSummaryReport>().InstancePerLifetimeScope();
        builder.RegisterType<AttendanceService>().InstancePerLifetimeScope();
        builder.RegisterType<OvertimeService>().InstancePerLifetimeScope();
    }
}
