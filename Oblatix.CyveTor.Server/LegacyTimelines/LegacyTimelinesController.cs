/*
 * Accepts a legacy client's upload for the signed-in user. It records the device environment, then
 * finds or creates the user's timeline for that environment and schema name. Under a timeline lock
 * it writes the uploaded folders, groups, group lists and activities into the timeline's change
 * log. It answers with the timeline key, its last sequence and the entity ids of the written
 * activities.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.Timelines.Locking;

namespace Oblatix.CyveTor.Server.LegacyTimelines;

/// <summary>
/// Legacy clients upload the signed-in user's timeline data of one device and schema; the
/// timeline is made on the first upload.
/// </summary>
[Route("api/legacyTimelines")]
[Authorize]
public class LegacyTimelinesController(ITimelineService timelineService, TimelineEnvironmentDatabase timelineEnvironmentDatabase,
    TimelineLockService timelineLockService, IUserAccessor userAccessor) : Controller
{
    [HttpPost("")]
    public async Task<IActionResult> Upload([FromBody] TimelineDataResource resource, CancellationToken cancellationToken)
    {
        var userId = userAccessor.User.UserId;
        // The environment is saved when the upload names the device or when the environment is
        // unknown; the display name falls back to the system name.
        if (resource.DeviceDisplayName != null || resource.Environment.DeviceSystemName != null || await timelineEnvironmentDatabase.GetAsync(resource.Environment.EnvironmentId, cancellationToken) == null)
            await timelineEnvironmentDatabase.SaveAsync(new TimelineEnvironment(resource.Environment, resource.DeviceDisplayName ?? resource.Environment.DeviceSystemName), cancellationToken);
        var timeline = (await timelineService.GetTimelinesAsync(cancellationToken))
                       .FirstOrDefault(a => a.OwnerId == userId && a.EnvironmentId == resource.Environment.EnvironmentId && a.Schema?.Type.Name == resource.SchemaName)
                       ?? new Timeline(Guid.NewGuid().ToString("N"), userId) { EnvironmentId = resource.Environment.EnvironmentId, Schema = new ChangeLogSchema(new(resource.SchemaName)) };

        // The update lock is requested with a ten-second timeout.
        using (await timelineLockService.LockTimelineForUpdateAsync(timeline.TimelineKey, TimeSpan.FromSeconds(10), cancellationToken))
        {
            var changeLog = await timelineService.GetChangeLogAsync(timeline.TimelineKey, cancellationToken);
            // Order matters: groups refer to the folder dictionary, group lists to groups, and
            // activities to both, each dictionary mapping an uploaded id to what Set returned.
            var folders = resource.Folders.ToDictionary(a => a.Id, a => changeLog.Set(EntityTypes.Folder, LegacyEntityValueFactory.CreateFolder(a)));
            var groups = resource.Groups.ToDictionary(a => a.Id, a => changeLog.Set(EntityTypes.Group, LegacyEntityValueFactory.CreateGroup(a, folders)));
            var groupLists = resource.GroupLists.ToDictionary(a => a.Id, a => changeLog.Set(EntityTypes.GroupList, LegacyEntityValueFactory.CreateGroupList(a, groups)));
            // Activities the factory maps to null are dropped, so the returned ids may be fewer
            // than the uploaded activities.
            var activityIds = resource.Activities.Select(a => LegacyEntityValueFactory.CreateActivity(a, true, groups, groupLists)).Where(a => a != null)
                .Select(a => changeLog.Set(EntityTypes.Activity, a).EntityId).ToArray();
            if (resource.AutoTagSettings != null)
                timeline = timeline with { AutoTagSettings = resource.AutoTagSettings };
            timeline = await timelineService.SaveChangeLogAsync(timeline, changeLog, cancellationToken);
            return Ok(new { timeline.TimelineKey, timeline.LastSequence, ActivityIds = activityIds });
        }
    }
}
