/*
 * Lists the signed-in user's own timelines for the settings page and merges one of them on
 * request. Get loads every timeline and every environment, keeps only the timelines the user owns,
 * and shapes each into a view model. The edit-timelines right turns on delete and merge for all of
 * them. Merge passes the key to MyTimelinesControllerService and nothing else.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

/// <summary>
/// The signed-in user's timelines; a tag timeline of a device can be merged into the user's server
/// tag timeline by those who edit timelines.
/// </summary>
[Route("ui-api/myTimelines")]
[Authorize]
public class MyTimelinesController(MyTimelinesControllerService myTimelinesControllerService, ITimelineService timelineService,
    TimelineEnvironmentDatabase timelineEnvironmentDatabase, IUserAccessor userAccessor, IAuthorizationTokenAccessor authorizationTokenAccessor,
    GlobalAppSettings appSettings) : Controller
{
    [HttpGet("")]
    public async Task<TimelineViewModel[]> Get(CancellationToken cancellationToken)
    {
        var user = userAccessor.User;
        var canEdit = authorizationTokenAccessor.Token.IsAuthorized(Operation.EditTimelines);
        var serverEnvironmentId = appSettings.GetSnapshot().GetEnvironmentEnvironmentId();
        // Keyed by environment id for the device-name lookup below; if two environments share an
        // id, ToDictionary throws.
        var environments = (await timelineEnvironmentDatabase.GetAllAsync(cancellationToken)).ToDictionary(a => a.Environment.EnvironmentId);
        // A timeline without a name shows its type name. If a timeline has no environment id, or
        // its environment is not found, its device name is built from a null environment. CanMerge
        // also needs a timeline from an environment other than the server's own, plus the tag
        // schema.
        return (await timelineService.GetTimelinesAsync(cancellationToken)).Where(a => a.OwnerId == user.UserId).Select(a => new TimelineViewModel
        {
            Username = user.Username,
            TimelineKey = a.TimelineKey,
            SchemaName = a.Schema?.Type.Name,
            DisplayName = a.Name ?? TimelinesViewHelper.GetTimelineTypeName(a),
            UpdatedUtcTime = a.UpdatedUtcTime,
            CurrentChangeId = (int)a.LastSequence,
            DeviceDisplayName = a.GetDeviceDisplayName(a.EnvironmentId == null ? null : environments.GetValueOrDefault(a.EnvironmentId)),
            CanDelete = canEdit,
            CanMerge = canEdit && a.EnvironmentId != serverEnvironmentId && a.Schema?.Type.Name == ChangeLogSchemas.Tag.Type.Name,
        }).ToArray();
    }

    [HttpPost("{timelineKey}/merge")]
    public async Task<IActionResult> Merge(string timelineKey, CancellationToken cancellationToken)
    {
        // Answers 204 No Content and returns no timeline data.
        await myTimelinesControllerService.MergeTimelineIntoServerTagTimelineAsync(timelineKey, cancellationToken);
        return NoContent();
    }
}
