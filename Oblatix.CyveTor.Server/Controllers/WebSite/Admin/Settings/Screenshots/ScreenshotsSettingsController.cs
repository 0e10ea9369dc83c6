/*
 * Reads and saves the global screenshot settings for the admin UI, behind the
 * EditScreenshotsSettings permission check. Both actions treat OpenID Connect deployments
 * differently. Reading returns only the enabled flag there. Saving is silently ignored there.
 * Saves go through an updater taken from GlobalAppSettings, which must be committed before it is
 * disposed.
 */
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Screenshots.Settings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Screenshots;

[Route("ui-api/screenshotsSettings")]
[Authorize]
public class ScreenshotsSettingsController : Controller
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
    private readonly GlobalAppSettings _globalAppSettings;

    public ScreenshotsSettingsController(
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        IGlobalAppSettingsSnapshot appSettingsSnapshot,
        GlobalAppSettings globalAppSettings)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _appSettingsSnapshot = appSettingsSnapshot;
        _globalAppSettings = globalAppSettings;
    }

    [HttpGet]
    [Route("")]
    public ScreenshotsSettingsViewModel GetScreenshotsSettings(CancellationToken cancellationToken)
    {
        // The snapshot is taken before the permission check, but nothing from it is returned
        // unless the check passes.
        var settings = _globalAppSettings.GetSnapshot();
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditScreenshotsSettings);
        var screenshotsSettings = settings.GetScreenshotsSettings();
        // Under OpenID Connect, Dir and KeepDays stay null in the returned model.
        return settings.AuthenticationType() != (string)AuthenticationType.OpenIdConnect
            ? new ScreenshotsSettingsViewModel
            {
                Enabled = screenshotsSettings.Enabled,
                KeepDays = screenshotsSettings.KeepDays,
                Dir = screenshotsSettings.Dir
            }
            : new ScreenshotsSettingsViewModel
            {
                Enabled = screenshotsSettings.Enabled
            };
    }

    [HttpPost]
    [Route("")]
    public async Task SaveScreenshotsSettings(bool screenshotsEnabled, string path, bool isPathDefault, int? daysLimitValue)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditScreenshotsSettings);
        // An OpenID Connect deployment returns without error, so the caller cannot tell that
        // nothing was stored.
        if (_appSettingsSnapshot.AuthenticationType() == (string)AuthenticationType.OpenIdConnect)return ;

        if (screenshotsEnabled)
        {
            // CancellationToken.None keeps an aborted request from interrupting a half-finished
            // update.
            using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
            // Enabling replaces the whole settings object. A default path is stored as null rather
            // than the posted string.
            updater.SetScreenshotsSettings(new ScreenshotsSettings(true, isPathDefault ? null : path, null, daysLimitValue, true));
            await updater.CommitAsync(CancellationToken.None);
        }
        else
        {
            using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
            // Disabling only flips the flag, so the stored directory and day limit survive for the
            // next time it is enabled.
            updater.SetScreenshotsEnabled(screenshotsEnabled);
            await updater.CommitAsync(CancellationToken.None);
        }
    }
}

public class ScreenshotsSettingsViewModel
{
    public bool Enabled { get; set; }
    public string? Dir { get; set; }
    public int? KeepDays { get; set; }

    public ScreenshotsSettingsViewModel()
    {
        
    }
}
