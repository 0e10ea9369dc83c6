/*
 * Computes, per user and year, the allowance and the work days that user's leaves and intervals
 * use inside that year. It streams one result for each stored allowance that matches the users and
 * years.
 */
using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence.AnnualLeaveDays;

/// <summary>
/// The users' annual leave allowances of the years, each with the work days the given annual
/// leaves and intervals take within its year; users without an allowance for a year get nothing.
/// </summary>
public class AnnualLeaveReader(AnnualLeaveDatabase annualLeaveDatabase, RangeServiceProvider rangeServiceProvider)
{
    public async IAsyncEnumerable<AnnualLeaveRemaining> GetAnnualLeaveRemainingAsync(int fromYear, int toYear, IEnumerable<int> userIds,
        IEnumerable<Leave> leaves, UserLeaveInterval[] intervals, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // The range service and the materialised inputs are made once per enumeration and shared
        // by every allowance below.
        var rangeService = rangeServiceProvider.Create();
        var userIdSet = userIds.ToHashSet();
        var leaveArray = leaves.ToArray();
        var allowances = await annualLeaveDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        foreach (var allowance in allowances.Where(a => userIdSet.Contains(a.UserId) && a.Year >= fromYear && a.Year <= toYear))
        {
            // Every leave passed in for the user counts, scaled by 0.5 for half days, while
            // intervals always count whole work days.
            var used = leaveArray.Where(a => a.UserId == allowance.UserId).Sum(a => WorkDays(allowance.Year, a.From, a.To) * a.DayFractionType.ToDayFractionValue())
                + intervals.Where(a => a.UserId == allowance.UserId).Sum(a => WorkDays(allowance.Year, a.From, a.To));
            yield return new AnnualLeaveRemaining(allowance.UserId, allowance.Year, allowance.Days, used);
        }

        // Clamps the range to the year before counting, so a leave from 30 Dec 2024 to 3 Jan 2025
        // counts only 1–3 Jan for a 2025 allowance.
        decimal WorkDays(int year, DateOnly from, DateOnly to)
        {
            var yearFrom = new DateOnly(year, 1, 1);
            var yearTo = new DateOnly(year, 12, 31);
            return rangeService.GetWorkDays(from > yearFrom ? from : yearFrom, to < yearTo ? to : yearTo).Length;
        }
    }
}
