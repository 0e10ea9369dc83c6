/*
 * Serves the general settings UI API. GET builds the model through the service and answers
 * conditional requests with an ETag computed from the model's JSON. Two POST actions persist the
 * theme and the left menu state into global settings through an updater that has to be committed.
 * A further GET lists time zones, and every action requires an authenticated user.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General.Models;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AppSettings.GlobalSettingsExtensions;
using Oblatix.CyveTor.Shared.UserSettings.Extensions.Theme;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Settings.General;

[Route("ui-api/generalSettings")]
public class GeneralSettingsController : Controller
{
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly IUserAccessor _userAccessor;
    private readonly GeneralSettingsControllerService _generalSettingsControllerService;

    public GeneralSettingsController
    (
        GlobalAppSettings globalAppSettings,
        IUserAccessor userAccessor,
        GeneralSettingsControllerService generalSettingsControllerService
    )
    {
        _globalAppSettings = globalAppSettings;
        _userAccessor = userAccessor;
        _generalSettingsControllerService = generalSettingsControllerService;
    }

    [Authorize]
    [HttpGet("")]
    public async Task<IActionResult> Get(CancellationToken cancellationToken)
    {
        var model = await _generalSettingsControllerService.CreateGeneralSettingsAsync(_userAccessor.User,
            cancellationToken);
        
        var serialized = model.ToJson();

        // A quoted base64 hash of the serialized model, so a change in any property, including the
        // enabled features, changes the tag.
        var eTag = $"\"{serialized.GetHashAsBase64String()}\"";

        Response.Headers.Append(
            HeaderNames.ETag,
            eTag);
        
        // Only a single If-None-Match value exactly equal to the tag gives 304; a list of tags or
        // a weak tag returns the full model. The ETag header is sent with both responses.
        return eTag == Request.Headers[HeaderNames.IfNoneMatch] ? new StatusCodeResult(StatusCodes.Status304NotModified) : new ObjectResult(model);
    }

    [Authorize]
    [HttpPost("saveTheme")]
    public async Task SaveTheme(bool darkTheme)
    {
        // Changes persist only after CommitAsync; the using disposes the updater either way.
        // CancellationToken.None keeps a client disconnect from aborting the save.
        using var updater = await _globalAppSettings.GetUpdaterAsync(CancellationToken.None);
        
        // False stores Light, never Default, so once saved, GeneralSettings.DarkTheme is no longer
        // null.
        updater.SetDisplayTheme(darkTheme ? Oblatix.CyveTor.Shared.UserSettings.Dto.Common.Themes.Dark : Oblatix.CyveTor.Shared.UserSettings.Dto.Common.Themes.Light);

        await updater.CommitAsync(CancellationToken.None);
    }

    [Authorize]
    [HttpPost("saveLeftMenuCollapsed")]
    public async Task SaveLeftMenuCollapsed(bool isLeftMenuCollapsed)
    {
        // Same updater-then-commit sequence as SaveTheme.
        using var updater = await _globalAppSettings.GetUpdaterAsync(CancellationToken.None);
        
        updater.SetIsLeftMenuCollapsed(isLeftMenuCollapsed);

        await updater.CommitAsync(CancellationToken.None);
    }

    [Authorize]
    [HttpGet("timeZones")]
    public Task<TimeZoneViewModel[]> GetTimeZones(CancellationToken cancellationToken)
        => _generalSettingsControllerService.GetTimeZones(cancellationToken);
}
