/*
 * Annual leave where remaining is allowance minus used; for example, 25 and 27.5 give -2.5.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;

public sealed record AnnualLeaveRemainingModel(decimal Allowance, decimal Used, decimal Remaining)
{
    public static AnnualLeaveRemainingModel? Create(YearAnnualLeaveRemainingModel? yearModel)
        => yearModel is null ? null : new(yearModel.Allowance, yearModel.Used, yearModel.Allowance - yearModel.Used);
}
