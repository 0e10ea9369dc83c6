namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;

/// <summary>
/// One user's row of the annual leave summary: work days per leave type, the annual allowance
/// left (when allowances are on) and the total.
/// </summary>
public sealed record AnnualLeaveSummaryItemModel(LeaveUserModel User, LeaveDaysModel[] LeaveDays, AnnualLeaveRemainingModel? AnnualLeaveRemaining, decimal TotalDays);
