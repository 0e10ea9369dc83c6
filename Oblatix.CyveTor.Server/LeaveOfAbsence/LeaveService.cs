/*
 * Runs the whole lifecycle of leave records: lookups, building display rows, creating, editing,
 * approval and deletion. Every change that goes through the approval flow follows the same path.
 * It checks which operations the current user may perform, takes a lock keyed by the leave owner's
 * user id, reloads the leave with an optional timestamp check, then saves or deletes it.
 * Notifications are sent only after the lock is released. A snapshot of the global settings
 * decides whether an approver is needed and which approval status a new leave starts with. Overlap
 * checks run inside the same lock, so two writes for one user cannot both pass.
 */
using System.Data;
using System.Security;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Server.Users.Filtering;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

public class LeaveService
{
    private readonly LeaveDatabase _leaveDatabase;
    private readonly LeaveTypeDatabase _leaveTypeDatabase;
    private readonly IUserAccessor _userAccessor;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly LeaveNotificationSender _leaveNotificationSender;
    private readonly IUserDatabase _userDatabase;
    private readonly AuthorizationReader _authorizationReader;
    private readonly TranslationCache _translationCache;
    private readonly RangeServiceProvider _rangeServiceProvider;
    private readonly TeamDatabase _teamDatabase;
    private readonly VisibleUsersChecker _visibleUsersChecker;
    /// <summary>
    /// Keyed by the leave owner's user id as a string. Create, update and every approval-flow
    /// operation lock on it, so writes for one user run one at a time while different users proceed
    /// in parallel.
    /// </summary>
    private readonly AsyncLockWithKey _updateLockWithKey = new(useCheckedLocking: true);

    public LeaveService(
        LeaveDatabase leaveDatabase,
        LeaveTypeDatabase leaveTypeDatabase,
        IUserAccessor userAccessor,
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        GlobalAppSettings globalAppSettings,
        LeaveNotificationSender leaveNotificationSender,
        IUserDatabase userDatabase,
        AuthorizationReader authorizationReader,
        TranslationCache translationCache,
        RangeServiceProvider rangeServiceProvider,
        TeamDatabase teamDatabase,
        VisibleUsersChecker visibleUsersChecker)
    {
        _leaveDatabase = leaveDatabase;
        _leaveTypeDatabase = leaveTypeDatabase;
        _userAccessor = userAccessor;
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _globalAppSettings = globalAppSettings;
        _leaveNotificationSender = leaveNotificationSender;
        _userDatabase = userDatabase;
        _authorizationReader = authorizationReader;
        _translationCache = translationCache;
        _rangeServiceProvider = rangeServiceProvider;
        _teamDatabase = teamDatabase;
        _visibleUsersChecker = visibleUsersChecker;
    }

    /// <summary>
    /// A null result means the id does not exist; LoadLeaveAsync turns that into an
    /// InvalidOperationException for the write paths.
    /// </summary>
    public async Task<Leave?> GetAsync(int leaveId, CancellationToken cancellationToken = default)
    {
        return await _leaveDatabase.GetAsync(leaveId, cancellationToken).ConfigureAwait(false);
    }

    public async Task<Leave[]> GetAllAsync(CancellationToken cancellationToken = default)
    {
        return await _leaveDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Loads every leave and filters in memory. Both ranges are inclusive: a leave from the 10th to
    /// the 12th matches a query from the 12th to the 15th, because From (12) &lt;= To (12) and To
    /// (15) &gt;= From (10). A null UserIds means all users, but an empty array matches nobody.
    /// </summary>
    public async Task<Leave[]> GetAsync(LeaveQuery query, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task();

        var leaves = await _leaveDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);

        var filteredLeaves = leaves.Where(a =>
            (query.UserIds == null || query.UserIds.Contains(a.UserId)) &&
            (query.From <= a.To && query.To >= a.From));

        // The approval-required setting is passed as a delegate, so it is read only inside
        // OnlyApproved and not on every call.
        return filteredLeaves
            .OnlyApproved(query.OnlyApproved, () => _globalAppSettings.GetSnapshot().GetLeaveApprovalRequired())
            .ToArray();
    }

    public async Task<LeaveWithUser[]> GetWithUserAsync(int year, bool approvedOnly, CancellationToken cancellationToken = default)
    {
        // Fills in the request user's id, so this overload always returns that user's leaves for
        // the year.
        return await this.GetWithUserAsync(year, _userAccessor.User.UserId, approvedOnly, cancellationToken);
    }

    /// <summary>
    /// Turns raw leaves into display rows by looking up each owner, leave type, approver name and
    /// allowed operations. The indexers on userById and leaveTypeById throw KeyNotFoundException if
    /// a leave points to a user or type that is not loaded. ToDictionary throws if two users or
    /// types share an id.
    /// </summary>
    public async Task<LeaveWithUser[]> GetWithUserAsync(
        Leave[] leaves,
        CancellationToken cancellationToken = default)
    {
        var users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
        var userById = users.ToDictionary(a => a.UserId);

        var leaveTypes = await _leaveTypeDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        var leaveTypeById = leaveTypes.ToDictionary(a => a.Id);

        var translation = await _translationCache
            .GetTranslationAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
        var rangeService = _rangeServiceProvider.Create();

        var editUsers = await _authorizationReader.GetAuthorizedUsersAsync(
                ResourceKey.Server,
                Operation.EditLeave,
                users,
                cancellationToken)
            .ConfigureAwait(false);
        // These are the users who currently hold EditLeave. A stored ApproverId is shown as the
        // approver only if that user is still in this set.
        var approverIds = editUsers.Select(a => a.UserId).ToHashSet();

        // Computed once for the whole batch rather than per row. The indexer further down relies
        // on every leave id being a key, which holds because the map is built from this same
        // array.
        var allowedOperationsByLeaveId = await GetAllowedOperationsByLeaveIdAsync(leaves, cancellationToken);

        return leaves
            .Select(a =>
            {
                var user = userById[a.UserId];
                var leaveType = leaveTypeById[a.LeaveTypeId];
                // approver and approvedBy can differ: approver is dropped when the stored approver
                // no longer holds EditLeave, while approvedBy keeps the display name as long as
                // the user record exists.
                var approver = a.ApproverId is not null && approverIds.Contains(a.ApproverId.Value)
                    ? a.ApproverId.Value
                    : (int?)null;
                var approvedBy = a.ApproverId is not null && userById.TryGetValue(a.ApproverId.Value, out var approverUser)
                    ? approverUser.DisplayName
                    : null;
                return LeaveWithUser.Create(
                    leave: a,
                    user: user,
                    leaveType: leaveType,
                    approver: approver,
                    approvedBy: approvedBy,
                    actualDays: rangeService.GetWorkDays(from: a.From, to: a.To).Length * a.DayFractionType.ToDayFractionValue(),
                    allowedOperations: allowedOperationsByLeaveId[a.Id].ToArray(),
                    translation);
            })
            .ToArray();
    }

    /// <summary>
    /// The annual-leave filter runs after GetAsync, so the query's own user, date and OnlyApproved
    /// filters still apply.
    /// </summary>
    public async Task<Leave[]> GetAnnualLeavesAsync(LeaveQuery query, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task();

        var annualLeaveType = await _leaveTypeDatabase.GetAnnualLeaveType(cancellationToken).ConfigureAwait(false);
        var annualLeaves = await GetAsync(query, cancellationToken).ConfigureAwait(false);

        annualLeaves = annualLeaves.Where(a => a.LeaveTypeId == annualLeaveType.Id).ToArray();

        return annualLeaves;
    }

    /// <summary>
    /// Returns true at once when approval is switched off. Otherwise two things must both hold: the
    /// user may EditLeave on their own leaves, and either the token grants EditLeave directly or
    /// the team-content-editor setting allows skipping. Example: approval on, own-leave rights
    /// granted through a team only, setting off → false.
    /// </summary>
    public async Task<bool> CanCurrentUserSkipApproval()
    {
        using var _ = Profiler.Task();
        var snapshot = _globalAppSettings.GetSnapshot();

        if (!snapshot.GetLeaveApprovalRequired())
            return true;

        var currentUserCanApprove = await _authorizationReader
            .IsAuthorizedAsync(
                _authorizationTokenAccessor.Token,
                userId: _userAccessor.User.UserId,
                Operation.EditLeave)
            .ConfigureAwait(false);

        var isContentEditor = _authorizationTokenAccessor.Token.IsAuthorized(Operation.EditLeave);
        var teamContentEditorCanSkipApproval = snapshot.GetTeamContentEditorCanSkipApproval();

        return currentUserCanApprove && (isContentEditor || teamContentEditorCanSkipApproval);
    }

    /// <summary>
    /// Returns null when the owner already has a leave that overlaps the range, and throws for any
    /// rule that is broken.
    /// </summary>
    public async Task<Leave?> CreateAsync(
        int leaveUserId,
        DateOnly from,
        DateOnly to,
        int typeId,
        DayFractionType dayFractionType,
        int? approverId,
        CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task();

        var isLeaveApprovalRequired = _globalAppSettings.GetSnapshot().GetLeaveApprovalRequired();

        if (isLeaveApprovalRequired)
        {
            // With approval on and no approver given, the creator becomes the approver. This makes
            // the leave Approved further down, subject to the self-approval check below.
            approverId ??= _userAccessor.User.UserId;
        }
        else
        {
            if (approverId is not null)
                throw new InvalidOperationException("Approver is not allowed when leave approval is not required");
        }

        // Catches a user naming themselves as approver of their own leave, including the defaulted
        // case above when they create their own leave.
        if (approverId == leaveUserId && !await CanCurrentUserSkipApproval())
            throw new SecurityException("Current user is not allowed to approve their own leave.");

        if (to < from)
            throw new ArgumentException("From date is bigger than To date");

        // There is no existing leave yet, so permission depends only on the owner and the current
        // user.
        await AssertOperationAllowedAsync(leave: null, leaveUserId, LeaveOperation.Create, cancellationToken).ConfigureAwait(false);
        // Confirms the approver exists, is not archived and may EditLeave for the owner. It throws
        // if approval is on and no approver is set.
        await CheckApproverAsync(leaveUserId, approverId, cancellationToken).ConfigureAwait(false);

        var leave = Leave.CreateNew(
            userId: leaveUserId,
            typeId: typeId,
            from: from,
            to: to,
            approvalStatus: isLeaveApprovalRequired
                ? approverId == _userAccessor.User.UserId
                    ? LeaveApprovalStatus.Approved
                    : LeaveApprovalStatus.PendingApproval
                : LeaveApprovalStatus.ApprovalNotRequired,
            dayFractionType: dayFractionType,
            approverId: approverId);

        Leave savedLeave;
        // The overlap check and the save sit under the same per-user lock. Two concurrent creates
        // for one user cannot both see an empty range and both save.
        using (await _updateLockWithKey.LockAsync(leaveUserId.ToString(), cancellationToken))
        {
            if (await LeaveForDaysExists(leave, cancellationToken).ConfigureAwait(false))
                return null;

            savedLeave = await _leaveDatabase.SaveAsync(leave, cancellationToken).ConfigureAwait(false);
        }

        // Runs outside the lock, so slow notification delivery does not hold up other writes for
        // this user.
        await _leaveNotificationSender.SendLeaveCreatedNotificationsAsync(savedLeave, _userAccessor.User.UserId, cancellationToken);

        return savedLeave;
    }

    /// <summary>
    /// Returns null if the new range overlaps another leave of the same owner. In that case nothing
    /// is saved and no notification is sent.
    /// </summary>
    public async Task<Leave?> UpdateAsync(
        int leaveId,
        DateOnly from,
        DateOnly to,
        int typeId,
        DayFractionType dayFractionType,
        RandomSequence? timestamp,
        CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task();

        if (to < from)
            throw new ArgumentException("From date is bigger than To date");

        Leave leaveBefore;
        Leave leaveAfter;
        // Checks the Update permission, waits for the owner's lock, reloads the leave and, when a
        // timestamp is given, rejects the call if the stored leave changed.
        using (var leaveLock = await LockLeaveForUpdateAsync(leaveId, timestamp, LeaveOperation.Update, cancellationToken)
                   .ConfigureAwait(false))
        {
            leaveBefore = leaveLock.Leave;

            // Only dates, type and day fraction are replaced. ApprovalStatus and ApproverId carry
            // over unchanged from the stored leave.
            var updatedLeave = leaveBefore with
            {
                From = from,
                To = to,
                LeaveTypeId = typeId,
                DayFractionType = dayFractionType,
            };

            // LeaveForDaysExists ignores the leave's own id, so its old range never counts as a
            // conflict.
            if (await LeaveForDaysExists(updatedLeave, cancellationToken).ConfigureAwait(false))
                // Leave for selected days exists already
                return null;

            // N.B. Use CancellationToken.None here so that the write cannot be canceled.
            leaveAfter = await _leaveDatabase.SaveAsync(updatedLeave, CancellationToken.None).ConfigureAwait(false);
        }

        // WARNING Uses cancellationToken! All database and critical side effects should be completed before this!
        await _leaveNotificationSender.SendLeaveUpdatedNotificationsAsync(leaveBefore, leaveAfter, _userAccessor.User.UserId, cancellationToken).ConfigureAwait(false);

        return leaveAfter;
    }

    /// <summary>
    /// Moves the leave to DeleteRequested under the named approver. If that approver is not the
    /// current user, ExecuteLeaveOperationAsync first checks they may EditLeave for the owner.
    /// </summary>
    public async Task<Leave> RequestDelete(
        int leaveId,
        int approverId,
        RandomSequence? timestamp,
        CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task();

        var leave = await ExecuteLeaveOperationAsync(
                leaveId,
                timestamp: timestamp,
                operation: LeaveOperation.RequestDelete,
                newApprovalStatus: LeaveApprovalStatus.DeleteRequested,
                newApproverId: approverId,
                cancellationToken)
            .ConfigureAwait(false);

        await _leaveNotificationSender.SendLeaveDeleteRequestedNotificationsAsync(leave, cancellationToken)
            .ConfigureAwait(false);

        return leave;
    }

    public async Task<Leave> CancelDeleteRequest(
        int leaveId,
        RandomSequence? timestamp,
        CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task();

        // Passing a null approver keeps the stored ApproverId, because of the ?? fallback in
        // ExecuteLeaveOperationAsync.
        var leave = await ExecuteLeaveOperationAsync(
                leaveId,
                timestamp: timestamp,
                operation: LeaveOperation.CancelDelete,
                newApprovalStatus: LeaveApprovalStatus.Approved,
                newApproverId: null,
                cancellationToken)
            .ConfigureAwait(false);

        return leave;
    }

    public async Task ApproveAsync(
        int leaveId,
        RandomSequence? timestamp,
        CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task();

        // The current user becomes the approver, so the separate approver check is skipped; the
        // Approve permission check has already run.
        var leave = await ExecuteLeaveOperationAsync(
                leaveId,
                timestamp: timestamp,
                LeaveOperation.Approve,
                newApprovalStatus: LeaveApprovalStatus.Approved,
                newApproverId: _userAccessor.User.UserId,
                cancellationToken)
            .ConfigureAwait(false);

        await _leaveNotificationSender.SendLeaveApprovedNotificationsAsync(leave, cancellationToken).ConfigureAwait(false);
    }

    public async Task DenyAsync(
        int leaveId,
        string? approverNotes,
        RandomSequence? timestamp,
        CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task();

        // A null status makes ExecuteLeaveOperationAsync delete the record. The returned leave is
        // the copy loaded before deletion, and the notification is built from it.
        var leave = await ExecuteLeaveOperationAsync(
                leaveId,
                timestamp: timestamp,
                LeaveOperation.Deny,
                newApprovalStatus: null,
                newApproverId: null,
                cancellationToken)
            .ConfigureAwait(false);

        await _leaveNotificationSender.SendLeaveDeclinedNotificationsAsync(
                leave,
                approverNotes,
                cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task DenyDeleteAsync(
        int leaveId,
        string? approverNotes,
        RandomSequence? timestamp,
        CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task();

        // Puts the leave back to Approved and records the current user as the one who refused the
        // deletion.
        var leave = await ExecuteLeaveOperationAsync(
                leaveId,
                timestamp: timestamp,
                LeaveOperation.DenyDelete,
                newApprovalStatus: LeaveApprovalStatus.Approved,
                newApproverId: _userAccessor.User.UserId,
                cancellationToken)
            .ConfigureAwait(false);

        await _leaveNotificationSender
            .SendLeaveDeleteDeniedNotificationsAsync(leave, approverNotes, cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task ApproveDeleteAsync(
        int leaveId,
        RandomSequence? timestamp,
        CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task();

        // Like DenyAsync, this removes the record and passes the pre-deletion copy to the
        // notification.
        var leave = await ExecuteLeaveOperationAsync(leaveId,
                timestamp: timestamp,
                LeaveOperation.ApproveDelete,
                newApprovalStatus: null,
                newApproverId: null,
                cancellationToken)
            .ConfigureAwait(false);

        await _leaveNotificationSender.SendLeaveDeleteApprovedNotificationsAsync(leave, cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task DeleteAsync(int leaveId, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task();

        // No timestamp, so there is no concurrency check, and no notification is sent. The Delete
        // permission still applies.
        await ExecuteLeaveOperationAsync(leaveId,
                timestamp: null,
                LeaveOperation.Delete,
                newApprovalStatus: null,
                newApproverId: null,
                cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Deletes the leave regardless of its current approval status.
    /// </summary>
    public async Task ForceDeleteAsync(int leaveId, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task();

        // Skips the per-user lock and the operation rules entirely; EditContent is the only gate.
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditContent);

        await _leaveDatabase.DeleteAsync(leaveId, cancellationToken);
    }

    public async Task DeleteAllForUserAsync(int userId, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task();

        // Requires EditTeams and deletes without the per-user lock or operation rules.
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditTeams);

        var leaves = await _leaveDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        var leaveIdsToRemove = leaves
            .Where(a => userId == a.UserId)
            .Select(a => a.Id)
            .ToArray();
        // Deletes one by one. If cancellation or an error stops the loop, the leaves already
        // removed stay removed.
        foreach (var leaveId in leaveIdsToRemove)
        {
            await _leaveDatabase.DeleteAsync(leaveId, cancellationToken).ConfigureAwait(false);
        }
    }

    public async Task<IReadOnlySet<LeaveOperation>> GetAllowedOperationsAsync(Leave leave, CancellationToken cancellationToken = default)
    {
        return await GetAllowedOperationsAsync(leave, leaveUserId: leave.UserId, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Batch form of the permission check. It loads only the users who own the given leaves and
    /// asks once which of them the current user may EditLeave. Add throws if two leaves share an
    /// id.
    /// </summary>
    public async Task<IReadOnlyDictionary<int, IReadOnlySet<LeaveOperation>>> GetAllowedOperationsByLeaveIdAsync(IReadOnlyList<Leave> leaves, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task();

        var globalAppSettingsSnapshot = _globalAppSettings.GetSnapshot();
        var approvalRequired = globalAppSettingsSnapshot.GetLeaveApprovalRequired();
        var users = await _userDatabase.GetAsync(
                UserDatabaseQuery.All.WithUserIds(leaves
                    .Select(a => a.UserId)
                    .Distinct()
                    .ToArray()),
            cancellationToken)
            .ConfigureAwait(false);
        var visibleUsers = await _authorizationReader.GetTargetUsersForOperationAsync(
                AuthorizationUser.Create(_userAccessor.User),
                Operation.EditLeave,
                users,
                cancellationToken)
            .ConfigureAwait(false);
        var editLeaveUserIds = visibleUsers
            .Select(a => a.UserId)
            .ToHashSet();
        var allowedOperationsByLeaveId = new Dictionary<int, IReadOnlySet<LeaveOperation>>();
        foreach (var leave in leaves)
        {
            allowedOperationsByLeaveId.Add(
                leave.Id,
                AllowedLeaveOperations.Get(
                    currentUserId: _userAccessor.User.UserId,
                    leaveUserId: leave.UserId,
                    usersCanSeeOtherUsersLeaves: globalAppSettingsSnapshot.GetUsersCanSeeOtherUsersLeaves(),
                    requestApprovalStatus: leave.ApprovalStatus,
                    currentUserCanApproveUsersLeaves: editLeaveUserIds.Contains(leave.UserId),
                    teamContentEditorCanSkipApproval: await CanCurrentUserSkipApproval().ConfigureAwait(false),
                    leaveApprovalRequired: approvalRequired
                ));
        }

        return allowedOperationsByLeaveId;
    }

    /// <summary>
    /// Picks the user ids in priority order: team members, then the single-"0" shortcut, then
    /// explicit ids, then all team members when grouping by team, then all users. The result always
    /// asks for approved leaves only.
    /// </summary>
    public async Task<LeaveQuery> CreateLeaveQueryAsync(int? teamId, string[] userIds, int currentUserId, DateOnly from, DateOnly to, GroupByUnit groupByUnit, CancellationToken cancellationToken)
    {
        var userIdsToQuery = Array.Empty<int>();

        if (teamId.HasValue)
        {
            // MustNotBeNull throws when the team id does not exist.
            var team = (await _teamDatabase.GetAsync(teamId.Value, cancellationToken).ConfigureAwait(false)).MustNotBeNull();
            userIdsToQuery = team.Members.Select(a => a.UserId).ToArray();
        }
        else if (userIds != null && userIds.Length == 1 && userIds[0] == "0")
        {
            // Only current user
            userIdsToQuery = [currentUserId];
        }
        else if (userIds is { Length: > 0 })
        {
            // For entries containing ';', only the part before the first ';' is parsed. int.Parse
            // throws FormatException on non-numeric input.
            userIdsToQuery = userIds
                .Select(a => a.Contains(';')
                    ? int.Parse(a.Split(';').First())
                    : int.Parse(a))
                .ToArray();
        }
        else if ((userIds == null || userIds.Length == 0) && groupByUnit == GroupByUnit.Team)
        {
            // If no users, but grouping by team, let's report all team members, even if they are not first team members
            var teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
            // Distinct removes users who belong to more than one team.
            userIdsToQuery = teams.SelectMany(a => a.Members).Select(a => a.UserId).Distinct().ToArray();
        }
        else
        {
            // if users and teams not specified, just fetch all users
            var users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
            userIdsToQuery = users.Select(a => a.UserId).ToArray();
        }

        var canSeeOthersLeaves = _globalAppSettings.GetSnapshot().GetUsersCanSeeOtherUsersLeaves();

        // When users may see each other's leaves, the chosen ids are used as they are. Otherwise
        // they are cut down to the users visible to the current user.
        if (canSeeOthersLeaves)
        {
            return new LeaveQuery(userIds: userIdsToQuery, from: from, to: to, onlyApproved: true);
        }

        var visibleUsers = await _visibleUsersChecker.GetUsersVisibleToCurrentUserAsync(userIdsToQuery)
            .ConfigureAwait(false);
        var finalUserIds = visibleUsers.Select(a => a.UserId).ToArray();
        return new LeaveQuery(userIds: finalUserIds, from: from, to: to, onlyApproved: true);
    }

    /// <summary>
    /// Approval on: an approver is required and must hold EditLeave for the owner. Approval off:
    /// any approver is rejected.
    /// </summary>
    private async Task CheckApproverAsync(int leaveUserId, int? approverId, CancellationToken cancellationToken)
    {
        if (_globalAppSettings.GetSnapshot().GetLeaveApprovalRequired())
        {
            if (approverId is null)
                throw new InvalidOperationException("Approver is required when leave approval is required");

            // Check that the approver is allowed to approve this user's leave
            var approverQuery = UserDatabaseQuery.All.WithUserId(approverId.Value) with { IncludeArchived = false };
            var approvers = await _userDatabase.GetAsync(approverQuery, cancellationToken).ConfigureAwait(false);
            var approver = approvers.SingleOrDefault();
            if (approver is null)
                throw new InvalidOperationException($"User {approverQuery.UserIds.Single()} not found");

            // Builds a token for the approver, not the current user, so the check below tests the
            // approver's own rights over the leave owner.
            var token = await _authorizationReader.CreateAuthorizationTokenAsync(
                    AuthorizationUser.Create(approver),
                    cancellationToken)
                .ConfigureAwait(false);

            await _authorizationReader
                .AssertAuthorizedAsync(token, userId: leaveUserId, Operation.EditLeave, cancellationToken)
                .ConfigureAwait(false);
        }
        else
        {
            if (approverId is not null)
                throw new InvalidOperationException("Approver is not allowed when leave approval is not required");
        }
    }

    /// <summary>
    /// Expects a non-null leave; the only caller here passes a leave that has just been loaded.
    /// </summary>
    private async Task AssertOperationAllowedAsync(Leave? leave, LeaveOperation operation, CancellationToken cancellationToken)
    {
        await AssertOperationAllowedAsync(leave, leaveUserId: leave!.UserId, operation, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Pairs the loaded leave with the per-user lock handle. Disposing it releases the lock only
    /// and never touches the leave.
    /// </summary>
    private class LeaveLock : IDisposable
    {
        private readonly IDisposable _leaveLock;

        public Leave Leave { get; }

        public LeaveLock(Leave leave, IDisposable leaveLock)
        {
            _leaveLock = leaveLock;
            Leave = leave;
        }

        public void Dispose()
        {
            _leaveLock.Dispose();
        }
    }

    /// <summary>
    /// Throws InvalidOperationException naming the operation, status and both user ids when the
    /// operation is not in the allowed set.
    /// </summary>
    private async Task AssertOperationAllowedAsync(Leave? leave, int leaveUserId, LeaveOperation operation, CancellationToken cancellationToken)
    {
        var allowedOperations = await GetAllowedOperationsAsync(leave, leaveUserId, cancellationToken).ConfigureAwait(false);

        if (allowedOperations.Contains(operation) is false)
            throw new InvalidOperationException(
                $"Operation {operation} is not allowed for leave {leave?.Id} with status {leave?.ApprovalStatus}. " +
                $"Leave user ID is {leaveUserId}, current user ID is {_userAccessor.User.UserId}.");
    }

    /// <summary>
    /// Passing a null leave is how creation asks for permissions: the approval status is then null
    /// and only the owner id matters.
    /// </summary>
    private async Task<IReadOnlySet<LeaveOperation>> GetAllowedOperationsAsync(Leave? leave, int leaveUserId, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task();

        // When a leave is given, its owner must match leaveUserId, so the rights checked are for
        // the actual owner.
        leave?.UserId.MustBe(leaveUserId);

        var globalAppSettingsSnapshot = _globalAppSettings.GetSnapshot();
        var isLeaveApprovalRequired = globalAppSettingsSnapshot.GetLeaveApprovalRequired();
        var currentUserCanApproveUserLeaves = await _authorizationReader
            .IsAuthorizedAsync(
                _authorizationTokenAccessor.Token,
                userId: leaveUserId,
                Operation.EditLeave,
                cancellationToken)
            .ConfigureAwait(false);

        var allowedOperations = AllowedLeaveOperations.Get(
            currentUserId: _userAccessor.User.UserId,
            leaveUserId: leaveUserId,
            usersCanSeeOtherUsersLeaves: globalAppSettingsSnapshot.GetUsersCanSeeOtherUsersLeaves(),
            requestApprovalStatus: leave?.ApprovalStatus,
            currentUserCanApproveUsersLeaves: currentUserCanApproveUserLeaves,
            teamContentEditorCanSkipApproval: await CanCurrentUserSkipApproval().ConfigureAwait(false),
            leaveApprovalRequired: isLeaveApprovalRequired);

        return allowedOperations;
    }

    /// <summary>
    /// The lock is held through the approver check and the save or delete. It is released when this
    /// method returns, before callers send notifications.
    /// </summary>
    private async Task<Leave?> ExecuteLeaveOperationAsync(
        int leaveId,
        RandomSequence? timestamp,
        LeaveOperation operation,
        LeaveApprovalStatus? newApprovalStatus,
        int? newApproverId,
        CancellationToken cancellationToken)
    {
        using var leaveLock = await LockLeaveForUpdateAsync(leaveId, timestamp, operation, cancellationToken).ConfigureAwait(false);

        // The current user's own rights were already checked through the operation permission.
        // Only a different approver needs the CheckApproverAsync test.
        if (newApproverId is not null && newApproverId != _userAccessor.User.UserId)
        {
            // New approver is a different user than the current user
            await CheckApproverAsync(leaveLock.Leave.UserId, approverId: newApproverId, cancellationToken).ConfigureAwait(false);
        }

        // A null status means the operation ends the leave, so the record is deleted instead of
        // saved.
        if (newApprovalStatus is null)
        {
            await _leaveDatabase.DeleteAsync(leaveId, cancellationToken).ConfigureAwait(false);
            return leaveLock.Leave;
        }

        return await _leaveDatabase.SaveAsync(
                leaveLock.Leave with
                {
                    ApproverId = newApproverId ?? leaveLock.Leave.ApproverId,
                    ApprovalStatus = newApprovalStatus.Value,
                },
                cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// True when another leave of the same owner overlaps the inclusive range, regardless of
    /// approval status, because onlyApproved is false. The leave's own id is skipped so an update
    /// does not collide with itself.
    /// </summary>
    private async Task<bool> LeaveForDaysExists(Leave leave, CancellationToken cancellationToken)
    {
        var leaves = await GetAsync(new LeaveQuery([leave.UserId], leave.From, leave.To, false), cancellationToken).ConfigureAwait(false);
        return leaves.Any(a => a.Id != leave.Id);
    }

    /// <summary>
    /// Acquires a per-user leave update lock and loads the current leave from the database.
    /// </summary>
    /// <param name="leaveId">Leave id.</param>
    /// <param name="timestamp">
    ///     Optimistic concurrency check. If not <see langword="null" />, throws a <see cref="DBConcurrencyException" />
    ///     if the leave was modified after the client's last read.
    /// </param>
    private async Task<LeaveLock> LockLeaveForUpdateAsync(int leaveId, RandomSequence? timestamp, LeaveOperation leaveOperation, CancellationToken cancellationToken)
    {
        // Every write path needs a request user for its permission checks and status rules.
        if (!_userAccessor.HasValue)
            throw new InvalidOperationException("Request user not set");

        // Loaded once before locking, so a caller without permission fails at once instead of
        // waiting for the lock.
        var leave = await LoadLeaveAsync().ConfigureAwait(false);

        await AssertOperationAllowedAsync(leave, leaveOperation, cancellationToken);

        // The lock key comes from the loaded leave's owner, matching the key CreateAsync uses for
        // that user.
        var userLeaveUpdateLock = await _updateLockWithKey.LockAsync(leave.UserId.ToString(), cancellationToken).ConfigureAwait(false);
        try
        {
            // Reloaded under the lock, because another writer may have changed or deleted the
            // leave in between. Only the not-found and timestamp checks are applied again; the
            // permission result comes from the first load.
            leave = await LoadLeaveAsync().ConfigureAwait(false);

            return new LeaveLock(leave, userLeaveUpdateLock);
        }
        catch
        {
            // No LeaveLock owns the handle yet, so it must be released here or the owner's lock
            // would stay taken.
            userLeaveUpdateLock.Dispose();
            throw;
        }

        async Task<Leave> LoadLeaveAsync()
        {
            var loadedLeave = await GetAsync(leaveId, cancellationToken).ConfigureAwait(false)
                ?? throw new InvalidOperationException($"Leave with id {leaveId} was not found");

            // Only applies when the client sends its last-seen timestamp. Without one, the latest
            // stored version is used.
            if (timestamp is not null && !loadedLeave.Timestamp.Equals(timestamp))
                throw new DBConcurrencyException($"Leave with id {loadedLeave.Id} was already updated");

            return loadedLeave;
        }
    }
}
