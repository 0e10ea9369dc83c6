/*
 * Registers the leave services with Autofac, each as one shared instance for the whole container.
 */
using Autofac;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AnnualLeaveDays;
using Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

public class LeaveModule : Module
{
    /// <summary>
    /// A single LeaveService, so that its per-user lock serialises every request.
    /// </summary>
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<LeaveService>().SingleInstance();
        builder.RegisterType<LeaveNotificationSender>().SingleInstance();
        // RangeServiceProvider and AnnualLeaveReader are singletons too; the reader makes a fresh
        // range service per enumeration through this provider.
        builder.RegisterType<RangeServiceProvider>().SingleInstance();
        builder.RegisterType<AnnualLeaveReader>().SingleInstance();
    }
}
