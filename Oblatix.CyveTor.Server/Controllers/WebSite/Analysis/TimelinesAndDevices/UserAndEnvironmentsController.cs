using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared.EnvironmentDisplay;
using static Oblatix.CyveTor.Server.Controllers.WebSite.Analysis.TimelinesAndDevices.TimelinesController;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Analysis.TimelinesAndDevices;

/// <summary>
/// The users with their devices and the devices' timelines that the signed-in user may view, in
/// its saved device order; with a date, archived users' timelines without data that day are left
/// out.
/// </summary>
[Route("ui-api/userAndEnvironments")]
[Authorize]
public class UserAndEnvironmentsController(TimelinesViewHelper timelinesViewHelper) : Controller
{
    [HttpGet("")]
    public async Task<UserDetailsViewModel[]> Get([FromQuery] string[]? timelineSchemas, [FromQuery] int? teamId, [FromQuery] string[]? userIds,
        [FromQuery] bool includeHidden, [FromQuery] DateOnly? date, CancellationToken cancellationToken)
    {
        var users = await timelinesViewHelper.GetUserEnvironmentsAsync(timelineSchemas, teamId, userIds!, true, false, includeHidden, cancellationToken);
        return date == null ? users : await timelinesViewHelper.FilterOutArchivedUsersWithNoDataAsync(users, date.Value, cancellationToken);
    }

    public class UserDetailsViewModel
    {
        public string DisplayName { get; set; } = "";
        public EnvironmentDetailsViewModel[] Environments { get; set; } = [];
    }

    public class EnvironmentDetailsViewModel
    {
        public string? EnvironmentId { get; set; }
        public EnvironmentEditorPropertiesModel? EditorProperties { get; set; }
        public string? DeviceName { get; set; }
        public string? OperatingSystemName { get; set; }
        /// <summary>"Server" or "Device".</summary>
        public string EnvironmentType { get; set; } = "";
        public bool IsVisible { get; set; }
        public bool HasScreenshots { get; set; }
        public TimelineDetailsViewModel[] Timelines { get; set; } = [];
    }
}
