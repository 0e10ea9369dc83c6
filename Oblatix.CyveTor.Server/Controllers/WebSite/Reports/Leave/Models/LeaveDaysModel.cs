/*
 * Leave days for one leave type, taken by id from that type's total work days.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;

public sealed record LeaveDaysModel(int LeaveTypeId, decimal Days)
{
    public static LeaveDaysModel Create(LeaveByTypeTotalWorkDays leaveDays) => new(leaveDays.LeaveType.Id, leaveDays.TotalWorkDays);
}
