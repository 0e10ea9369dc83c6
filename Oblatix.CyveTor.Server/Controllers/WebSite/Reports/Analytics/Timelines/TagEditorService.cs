using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Tags.Labels;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Oblatix.CyveTor.Shared.TimelineEntities;
using Oblatix.CyveTor.Shared.Users;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;

public class TagEditorService
{
    private readonly ServerTagTimelineService _serverTagTimelineService;
    private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;
    private readonly TimelineServiceHelper _timelineServiceHelper;
    private readonly TimelineLockService _timelineLockService;
    private readonly TagService _tagService;
    private readonly IActivityReader _activityReader;
    private readonly ReportService _reportService;
    private readonly GroupService _groupService;
    private readonly TeamDatabase _teamDatabase;
    private readonly IUserDatabase _userDatabase;
    private readonly IUserAccessor _userAccessor;

    public TagEditorService(ServerTagTimelineService serverTagTimelineService,
        TimelineEnvironmentDatabase timelineEnvironmentDatabase, TimelineServiceHelper timelineServiceHelper,
        TimelineLockService timelineLockService, TagService tagService,
        IActivityReader activityReader, ReportService reportService,
        GroupService groupService, TeamDatabase teamDatabase, IUserDatabase userDatabase, IUserAccessor userAccessor)
    {
        _serverTagTimelineService = serverTagTimelineService;
        _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
        _timelineServiceHelper = timelineServiceHelper;
        _timelineLockService = timelineLockService;
        _tagService = tagService;
        _activityReader = activityReader;
        _reportService = reportService;
        _groupService = groupService;
        _teamDatabase = teamDatabase;
        _userDatabase = userDatabase;
        _userAccessor = userAccessor;
    }
    
    public async Task<TagEditorData?> GetTagEditorTags(int userId, CancellationToken cancellationToken)
    {
        // Returns null when the user has no server tag timeline. It throws if the caller
        // lacks edit access.
        var serverTagTimeline = await CheckAccessToTimelineAndGetTimelineAsync(userId, cancellationToken).ConfigureAwait(false);
        if (serverTagTimeline == null)
            return null;
        
        // Waits up to 5 seconds for the Activity report to reach the timeline's last
        // change sequence, so that the counts below include recent edits. If it is not ready in
        // time, null is returned instead of stale data.
        var activityReport = await _reportService.WaitForReportAsync(
            "Activity", serverTagTimeline.PublishKey,
            serverTagTimeline.GetLastChangeId()?.Sequence,
            TimeSpan.FromSeconds(5),
            cancellationToken).ConfigureAwait(false);
        
        if(activityReport == null)
            return null;

        var query = new GetActivitiesQuery.General(new[] { serverTagTimeline.TimelineKey });
        var result = await _activityReader.GetAsync(query, cancellationToken).ToArrayAsync(cancellationToken).ConfigureAwait(false);

        // This builds one row per tag name across all activities, with billable labels
        // excluded. The key, colour and icon are taken from the first occurrence. Hours are summed
        // from each activity's duration. For example, two activities of 1.5 h and 0.25 h give 2
        // uses and 1.75 hours, and the last-used value is the latest StartTime.
        var groups = result
            .SelectMany(a => a.GroupList.Groups.Where(a => !a.Name.Contains(TagLabels.Billable)).Select(c => new {Group = c, StartTime = a.StartTime, EndTime = a.EndTime}))
            .GroupBy(a => a.Group.Name)
            .Select(a => new TagEditorTag(a.First().Group.Key, a.Key, JsonHelper.ToJsonDateTime(a.Max(c => c.StartTime)), a.Count(), a.Sum(d => (d.EndTime - d.StartTime).TotalHours), a.First().Group.CommonId, a.First().Group.Color, a.First().Group.ReportGroupType, a.First().Group?.Icon16 == null
                        ? (a.First().Group.Color).GetColor(new[] { a.First().Group }, e => e.Color, f => f.SkipColor)
                        : a.First().Group.Icon16.GetIconHash()))
            .ToArray();

        // This builds one row per distinct tag combination name. The display name joins
        // the single tags with ", ", with labels removed. Count, hours and last use are computed
        // as for single tags. Only the colour of this field is prefixed with "#".
        var combinations = result
            .GroupBy(a => a.Name)
            .Select(a => new TagEditorTagCombination(new TagEditorTagCombinationsTag(a.First().GroupList.Key, string.Join(", ", a.Key.GetAllSingleTagsInSingleCasingFromTagCombination().GetDisplayNameWithoutLabels()), a.Key.IsBillable(), "#" + a.First().GroupList.Color.GetColor(a.First().GroupList.Groups, c => c.Color, d => d.SkipColor), a.First().GroupList.ReportGroupType, a.First().Group?.Icon16 == null ? (a.First().GroupList.Color).GetColor(a.First().GroupList.Groups, e => e.Color, f => f.SkipColor) : a.First().Group.Icon16.GetIconHash()), JsonHelper.ToJsonDateTime(a.Max(g => g.StartTime)), a.Count(), a.Sum(i => (i.EndTime - i.StartTime).TotalHours), a.First().CommonGroupListId))
            .ToArray();
        
        return new (combinations, groups);
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "ReSharper.DPA", 
        "DPA0002: Excessive memory allocations in SOH",
        Justification = "Lock-and-do operations need a delegate to execute within the lock scope.")]
    public async Task DeleteTagCombination(int groupListId, int userId, CancellationToken cancellationToken)
    {
        var serverTagTimeline = await CheckAccessToTimelineAndGetTimelineAsync(userId, cancellationToken).ConfigureAwait(false);
        if (serverTagTimeline == null)
            return;
        
        // The delete runs on the timeline returned by the lock, not the one loaded above,
        // so the change applies to the locked, up-to-date instance.
        await LockTimelineAndExecuteAsync(serverTagTimeline.TimelineKey, a => _tagService.DeleteTagListsAsync(a, [groupListId], cancellationToken), 
            cancellationToken).ConfigureAwait(false);
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "ReSharper.DPA", 
        "DPA0002: Excessive memory allocations in SOH",
        Justification = "Lock-and-do operations need a delegate to execute within the lock scope.")]
    public async Task DeleteTag(int groupId, int userId, CancellationToken cancellationToken)
    {
        var serverTagTimeline = await CheckAccessToTimelineAndGetTimelineAsync(userId, cancellationToken).ConfigureAwait(false);
        if (serverTagTimeline == null)
            return;
        
        await LockTimelineAndExecuteAsync(serverTagTimeline.TimelineKey, a => _tagService.DeleteTagsAsync(a, [groupId], cancellationToken), 
            cancellationToken).ConfigureAwait(false);
    }


    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "ReSharper.DPA", 
        "DPA0002: Excessive memory allocations in SOH",
        Justification = "Lock-and-do operations need a delegate to execute within the lock scope.")]
    public async Task RenameTagCombination(int groupListId, string newName, int userId, CancellationToken cancellationToken)
    {
        var serverTagTimeline = await CheckAccessToTimelineAndGetTimelineAsync(userId, cancellationToken).ConfigureAwait(false);
        if (serverTagTimeline == null)
            return;
        
        await LockTimelineAndExecuteAsync(serverTagTimeline.TimelineKey, a => _tagService.RenameTagListsAsync(a, [new (groupListId, newName)], true, true, 
            cancellationToken), cancellationToken).ConfigureAwait(false);
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "ReSharper.DPA", 
        "DPA0002: Excessive memory allocations in SOH",
        Justification = "Lock-and-do operations need a delegate to execute within the lock scope.")]
    public async Task RenameTag(int groupId, string newName, int userId, CancellationToken cancellationToken)
    {
        var serverTagTimeline = await CheckAccessToTimelineAndGetTimelineAsync(userId, cancellationToken).ConfigureAwait(false);
        if (serverTagTimeline == null)
            return;
        
        await LockTimelineAndExecuteAsync(serverTagTimeline.TimelineKey, a => _tagService.RenameTagsAsync(a, [groupId], newName, true, 
            cancellationToken), cancellationToken).ConfigureAwait(false);
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "ReSharper.DPA", 
        "DPA0002: Excessive memory allocations in SOH",
        Justification = "Lock-and-do operations need a delegate to execute within the lock scope.")]
    public async Task ChangeTagCombinationColorAsync(int groupListId, string newColor, int userId, CancellationToken cancellationToken)
    {
        var serverTagTimeline = await CheckAccessToTimelineAndGetTimelineAsync(userId, cancellationToken).ConfigureAwait(false);
        if (serverTagTimeline == null)
            return;
        
		// Only the combination's colour is changed. The empty second dictionary leaves
		// the other per-list settings untouched.
		await LockTimelineAndExecuteAsync(serverTagTimeline.TimelineKey, a => _tagService.ChangeTagListsColorAsync(a, 
            new Dictionary<int, string>
            {
                {groupListId, newColor}
            }
            , ReadOnlyDictionary<int, Tuple<string, bool>>.Empty, cancellationToken), cancellationToken).ConfigureAwait(false);
    }
    
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "ReSharper.DPA", 
        "DPA0002: Excessive memory allocations in SOH",
        Justification = "Lock-and-do operations need a delegate to execute within the lock scope.")]
    public async Task ChangeTagColorAsync(int groupId, string newColor, int userId, CancellationToken cancellationToken)
    {
        var serverTagTimeline = await CheckAccessToTimelineAndGetTimelineAsync(userId, cancellationToken).ConfigureAwait(false);
        if (serverTagTimeline == null)
            return;
        
        // A single tag's colour goes through the group service, unlike the combination
        // colour, which goes through the tag service.
        await LockTimelineAndExecuteAsync(serverTagTimeline.TimelineKey, a => _groupService.ChangeGroupColorAsync(a, new[] { groupId }, newColor, 
            cancellationToken), cancellationToken).ConfigureAwait(false);
    }

    public async Task<IEnumerable<int>> GetUserIdsForTagEditingAsync(int? userId, int? teamId, CancellationToken cancellationToken)
    {
        // userId is null and teamId is 0 together mean every user. Archived users are
        // included so their tags can still be edited. A null or 0 userId with a non-zero team
        // falls through to the team branch below; a user's id with team 0 means that user alone.
        if (userId is null && teamId is 0)
        {
            var users = await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = true }, cancellationToken).ConfigureAwait(false);

            return users.Select(a => a.UserId);
        }

        if (teamId is not null and not 0)
        {
            var team = await _teamDatabase.GetAsync(teamId.Value, cancellationToken);

            // An unknown teamId is treated as an error rather than as an empty selection.
            if (team == null)
                throw new NoNullAllowedException("Team should not be null");
            // Only members with no EnvironmentId are kept. A non-null userId narrows the
            // team to that one member, so the result is empty when that user is not in the team.
            return team.Members.Where(a => a.EnvironmentId == null && (userId == null || a.UserId == userId)).Select(a => a.UserId);
        }
        
        // A userId of 0 means the calling user. This line is reached only when teamId is
        // null or 0, and a null userId here throws on .Value.
        return new[] { userId is 0 ? _userAccessor.User.UserId : userId.Value };
    }

    /// <summary>
    /// Loads the user's server tag timeline and requires EditContent access to it. It
    /// returns null when no timeline exists, which callers treat as nothing to do. Denied access
    /// throws a SecurityException rather than returning null, so a caller cannot mistake it for "no
    /// timeline".
    /// </summary>
    private async Task<Timeline?> CheckAccessToTimelineAndGetTimelineAsync(int userId, CancellationToken cancellationToken)
    {
        var serverTagTimeline = await _serverTagTimelineService.GetServerTagTimelineAsync(userId, cancellationToken).ConfigureAwait(false);

        if (serverTagTimeline == null)
            return null;

        // The environment is looked up only for timelines that belong to one. It is
        // needed here only for the device display name passed to the access check.
        var environment = serverTagTimeline.EnvironmentId == null ? null : await _timelineEnvironmentDatabase.GetAsync(serverTagTimeline.EnvironmentId, cancellationToken).ConfigureAwait(false);

        if (!await _timelineServiceHelper.HasAccessToTimelineAsync(serverTagTimeline.OwnerId,
                serverTagTimeline.GetDeviceDisplayName(environment), serverTagTimeline.EnvironmentId,
                TimelineAccessType.EditContent, cancellationToken).ConfigureAwait(false))
        {
            throw new System.Security.SecurityException("Not allowed.");
        }

        return serverTagTimeline;
    }

    /// <summary>
    /// Runs func while holding the update lock on the timeline, waiting at most 10 seconds
    /// to acquire it. The lock is released when the using scope ends, after func completes or
    /// throws.
    /// </summary>
    private async Task LockTimelineAndExecuteAsync(string timelineKey, Func<Timeline, Task> func, CancellationToken cancellationToken)
    {
        using var updateableTimelineLock = await _timelineLockService.LockAndGetTimelineForUpdateAsync(timelineKey, TimeSpan.FromSeconds(10), cancellationToken).ConfigureAwait(false);
        // func must be awaited inside the scope. Returning the task without awaiting it
        // would release the lock before the update finishes.
        await func(updateableTimelineLock.Timeline).ConfigureAwait(false);
    }
}
