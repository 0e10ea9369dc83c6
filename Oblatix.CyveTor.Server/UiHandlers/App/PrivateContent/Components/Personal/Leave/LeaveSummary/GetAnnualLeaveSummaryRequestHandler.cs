/*
 * Builds a yearly leave summary per visible user: work days taken for each leave type, a total,
 * and, when the allowance feature is on, the annual leave remaining. The caller must be authorized
 * for EditLeave. Users are then narrowed by tenant or by authorization, and their leaves for the
 * year are loaded and grouped by user. Each user's leaves are turned into weighted work-day sums
 * using the range service, and the remaining-allowance lookup is attached only if the setting
 * enables it.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AnnualLeaveDays;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Users;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave.LeaveSummary;

public class GetAnnualLeaveSummaryRequestHandler(
    LeaveService leaveService,
    LeaveTypeDatabase leaveTypeDatabase,
    AnnualLeaveReader annualLeaveReader,
    RangeServiceProvider rangeServiceProvider,
    GlobalAppSettings globalAppSettings,
    IUserAccessor userAccessor,
    IUserDatabase userDatabase,
    IAuthorizationTokenAccessor authorizationTokenAccessor,
    AuthorizationReader authorizationReader,
    IMultitenancySettings multitenancySettings,
    ITenantAccessor tenantAccessor) : IRequestHandler<GetAnnualLeaveSummaryRequest, GetAnnualLeaveSummaryResponse>
{
    public async Task<GetAnnualLeaveSummaryResponse> Handle(GetAnnualLeaveSummaryRequest request, CancellationToken cancellationToken)
    {
        // The authorization check runs before any user or leave data is read.
        await authorizationReader.AssertAuthorizedAsync(authorizationTokenAccessor.Token, operation: Operation.EditLeave, cancellationToken: cancellationToken).ConfigureAwait(false);

        // A Year of 0 means the current UTC year. Any other value spans January 1 to December 31
        // of that year.
        var from = new DateOnly(request.Year == 0 ? DateTime.UtcNow.Year : request.Year, 1, 1);
        var to = new DateOnly(request.Year == 0 ? DateTime.UtcNow.Year : request.Year, 12, 31);

        var users = await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);

        // With multitenancy on, only the user whose id matches the tenant's user stays in the
        // list. Otherwise the list holds the users the current user may edit leave for.
        if (multitenancySettings.Enabled)
        {
            users = users.Where(u => u.UserId == tenantAccessor.Tenant.UserId).ToArray();
        }
        else
        {
            users = await authorizationReader.GetTargetUsersForOperationAsync(
                AuthorizationUser.Create(userAccessor.User), Operation.EditLeave, users, cancellationToken).ConfigureAwait(false);
        }

        var leaves = await leaveService.GetAsync(new LeaveQuery(users.Select(u => u.UserId).ToArray(), from, to), cancellationToken).ConfigureAwait(false);

        var leavesWithUser = await leaveService.GetWithUserAsync(leaves, cancellationToken).ConfigureAwait(false);
        // Users without leaves have no entry here, so GetValueOrDefault below yields null for
        // them. That null drives both the display filter and the empty per-type array.
        var leavesByUserIds = leavesWithUser.GroupBy(l => l.User.UserId).ToDictionary(g => g.Key, g => g.ToArray());

        var rangeService = rangeServiceProvider.Create();
        var annualLeaveType = await leaveTypeDatabase.GetAnnualLeaveType(cancellationToken).ConfigureAwait(false);

        var annualLeaveSettings = globalAppSettings.GetSnapshot();
        var annualLeaveAllowanceEnabled = annualLeaveSettings.GetAnnualLeaveAllowanceEnabled();

        // This stays null when the allowance is disabled, so the remaining model at the end is
        // created from null.
        Func<int, YearAnnualLeaveRemainingModel>? createAnnualLeaveRemainingForUser = null;

        if (annualLeaveAllowanceEnabled)
        {
            // The remaining allowance is computed for one year only, with the same year as both
            // bounds. It uses only leaves of the annual leave type and no extra intervals.
            var annualLeaveRemainingByUserId = await annualLeaveReader.GetAnnualLeaveRemainingAsync(
                from.Year,
                from.Year,
                users.Select(u => u.UserId),
                leaves.Where(x => x.LeaveTypeId == annualLeaveType.Id),
                Array.Empty<UserLeaveInterval>(),
                cancellationToken).ToDictionaryAsync(l => l.UserId, cancellationToken: cancellationToken).ConfigureAwait(false);

            // A user missing from the reader's results gets an empty remaining model for the year
            // rather than no model.
            createAnnualLeaveRemainingForUser = userId =>
                annualLeaveRemainingByUserId.TryGetValue(userId, out var model) ?
                    YearAnnualLeaveRemainingModel.Create(model) :
                    YearAnnualLeaveRemainingModel.CreateEmpty(userId, from.Year);
        }

        // Before work days are counted, each leave is clipped to the requested year. A leave
        // running from late December into January therefore counts only its days that fall inside
        // the year being summarized.
        var items = users.Select(u => new
        {
            User = u,
            Leaves = leavesByUserIds.GetValueOrDefault(u.UserId)
        })
        .Where(x => LeaveUserHelper.ShouldDisplayUser(isArchived: x.User.ActiveStatus == UserActiveStatus.Archived, isExpanded: false, isUserWithLeaves: x.Leaves != null))
        .Select(x =>
        {
            // Work days per leave within the year are weighted by the day fraction. For example, 5
            // work days with a fraction value of 0.5 count as 2.5, and the results are summed per
            // leave type. A user with no leaves gets an empty array.
            var leaveTypeWithDays = x.Leaves?
                .GroupBy(l => l.LeaveType)
                .Select(g => new LeaveByTypeTotalWorkDays(
                    g.Key,
                    g.Sum(l => (decimal)rangeService.GetWorkDays(l.From > from ? l.From : from, l.To < to ? l.To : to).Length * l.DayFractionType.ToDayFractionValue())))
                .ToArray() ?? Array.Empty<LeaveByTypeTotalWorkDays>();

            return new
            {
                x.User,
                LeaveTypeWithDays = leaveTypeWithDays
            };
        })
        .Select(x => new AnnualLeaveSummaryItemModel(
            LeaveUserModel.Create(x.User),
            x.LeaveTypeWithDays.Select(LeaveDaysModel.Create).ToArray(),
            AnnualLeaveRemainingModel.Create(createAnnualLeaveRemainingForUser?.Invoke(x.User.UserId)),
            x.LeaveTypeWithDays.Sum(l => l.TotalWorkDays)))
        .ToArray();

        return new GetAnnualLeaveSummaryResponse(items);
    }
}
