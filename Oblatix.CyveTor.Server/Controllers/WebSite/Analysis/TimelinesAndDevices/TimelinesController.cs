/*
 * Serves the timelines view. Both actions default to the signed-in user when no user id is given.
 * Both tell TimelinesViewHelper whether another user's timelines are being viewed. GetPersonal
 * also passes the day start shift from the current settings snapshot.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Time;
using static Oblatix.CyveTor.Server.Controllers.WebSite.Analysis.TimelinesAndDevices.UserAndEnvironmentsController;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Analysis.TimelinesAndDevices;

/// <summary>
/// One user's devices and timelines (the signed-in user's without a user id), and whether new
/// timelines came since the page listed its own.
/// </summary>
[Route("ui-api/timelines")]
[Authorize]
public class TimelinesController(TimelinesViewHelper timelinesViewHelper, IUserAccessor userAccessor, GlobalAppSettings appSettings) : Controller
{
    [HttpGet("personal")]
    public Task<PersonalTimelinesResult> GetPersonal([FromQuery] int? userId, [FromQuery] bool includeHidden, CancellationToken cancellationToken)
        => timelinesViewHelper.GetPersonalTimelineResultAsync((userId ?? userAccessor.User.UserId).ToString(), userId != null && userId != userAccessor.User.UserId,
            includeHidden, appSettings.GetSnapshot().GetDayStartShift(), cancellationToken);

    [HttpPost("checkForNew")]
    public async Task<bool> CheckForNew([FromBody] string[] existingTimelineKeys, [FromQuery] int? userId, CancellationToken cancellationToken)
        => await timelinesViewHelper.CheckForNewTimelines(existingTimelineKeys, userId ?? userAccessor.User.UserId,
            userId != null && userId != userAccessor.User.UserId, cancellationToken);

    public record TimelineDetailsViewModel(string TimelineKey, string TimelineType, string? DisplayName, bool IsPrivate, bool IsExternalSource,
        string? Color, bool IsVisible, string? IconHash, string? Description);

    public class PersonalTimelinesResult
    {
        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        public UserDetailsViewModel[] Users { get; set; } = [];
        public DayStartShift ShiftDayStart { get; set; }
        public bool ServerTimelineExists { get; set; }
    }
}
