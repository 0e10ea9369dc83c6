/*
 * Serves the FreshBooks plug-in's UI API: the configuration and settings forms and their saves,
 * the OAuth sign-in and its redirect, a manual sync and the sync reports. Every action first
 * checks that the caller may configure plug-ins. The connect flow runs SaveConfiguration, after
 * which StartOAuth sends the browser to FreshBooks. EndOAuth then receives the code, stores the
 * administrator and loads the tags. Settings are written through the tenant's updater with
 * multitenancy, otherwise through the global one.
 */
using CyveTor.Server.Plugins.FreshBooks.Authentication;
using CyveTor.Server.Plugins.FreshBooks.DataAccess;
using CyveTor.Server.Plugins.FreshBooks.Reporting;
using CyveTor.Server.Plugins.FreshBooks.Settings;
using CyveTor.Server.Plugins.FreshBooks.Sync;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.Plugins.Connections.Forms;
using Oblatix.CyveTor.Server.Plugins.Connections.SyncReports;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace CyveTor.Server.Plugins.FreshBooks;

/// <summary>
/// The plug-in's actions, for those who may configure plug-ins: configure the OAuth app, connect
/// (the OAuth sign-in and its redirect), settings, sync now and the sync reports.
/// </summary>
[Authorize]
[Route("ui-api/plugins/freshbooks")]
public class FreshBooksController(ConnectionUrls connectionUrls, GlobalAppSettings appSettings, IPluginSecretProtector secretProtector, IMultitenancySettings multitenancySettings,
    TranslationCache translationCache, IAuthorizationTokenAccessor authorizationTokenAccessor, AuthenticationService authenticationService,
    FreshBooksTagCombinationsUpdater tagCombinationsUpdater, SyncService syncService, SyncReportService syncReportService) : Controller
{
    /// <summary>
    /// The same absolute URL is sent when authorizing and when exchanging the code, as OAuth 2
    /// requires them to match. It is also shown on the configuration form so it can be registered
    /// with the app.
    /// </summary>
    private string RedirectUri => Request.GetAbsoluteUrl(connectionUrls.RedirectUriEndpoint());

    /// <summary>
    /// Checks ConfigurePlugins before every action, the OAuth redirect included.
    /// </summary>
    public override void OnActionExecuting(ActionExecutingContext context) => authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigurePlugins);

    [HttpGet("configure")]
    public async Task<ConnectionForm> GetConfigurationForm(CancellationToken cancellationToken)
    {
        var translation = (await translationCache.GetTranslationAsync(cancellationToken: cancellationToken)).Mapper;
        var configuration = appSettings.GetSnapshot().GetFreshBooksConfiguration(secretProtector);
        return new ConnectionForm(translation["freshBooks.configure"], null,
        [
            new ConnectionInputField("clientId", ConnectionInputField.TypeString, translation["freshBooks.clientId"], Value: configuration?.ClientId),
            new ConnectionInputField("clientSecret", ConnectionInputField.TypeString, translation["freshBooks.clientSecret"]),
            new ConnectionLabelsField("redirectUri", translation["freshBooks.redirectUri"], Values: [RedirectUri])
        ], [new ConnectionAction(translation["freshBooks.save"], connectionUrls.ApiAction("configure"), ConnectionActionType.Post)], ConnectionProvider.IconName);
    }

    /// <returns>The connect action that follows.</returns>
    [HttpPost("configure")]
    public async Task<ConnectionAction> SaveConfiguration([FromBody] Configuration configuration, CancellationToken cancellationToken)
    {
        using (var updater = await appSettings.GetFreshBooksUpdaterAsync(multitenancySettings, cancellationToken))
        {
            updater.SetFreshBooksConfiguration(configuration, secretProtector);
            await updater.CommitAsync(cancellationToken);
        }

        // An ApiRedirect to the OAuth URI takes the user straight to the FreshBooks sign-in after
        // saving.
        return new ConnectionAction(null, connectionUrls.OAuthUri(), ConnectionActionType.ApiRedirect);
    }

    [HttpGet("oauth")]
    public IActionResult StartOAuth() => Redirect(authenticationService.GetAuthorizeUri(RedirectUri));

    /// <summary>
    /// FreshBooks sends the browser back here with the code: the user is connected and the projects
    /// loaded as tags.
    /// </summary>
    [HttpGet("redirect")]
    public async Task<IActionResult> EndOAuth(string code, CancellationToken cancellationToken)
    {
        await authenticationService.ConnectAsync(code, RedirectUri, cancellationToken);
        // Runs after the connect, so the administrator is stored before the projects are loaded as
        // tags.
        await tagCombinationsUpdater.InitStoredTagCombinationForTenantAsync(cancellationToken);
        return Redirect(ConnectionUrls.ConnectionsConfiguration);
    }

    [HttpGet("settings")]
    public async Task<ConnectionForm> GetSettingsForm(CancellationToken cancellationToken)
    {
        var translation = (await translationCache.GetTranslationAsync(cancellationToken: cancellationToken)).Mapper;
        // Without saved settings, the client name is not shown.
        var showClientName = appSettings.GetSnapshot().GetFreshBooksSettings()?.ShowClientName ?? false;
        return new ConnectionForm(translation["freshBooks.settings"], null,
            [new ConnectionRadio("showClientName", translation["freshBooks.showClientName"], null, null, [new(translation["yes"], true), new(translation["no"], false)], showClientName)],
            [new ConnectionAction(translation["freshBooks.save"], connectionUrls.ApiAction("settings"), ConnectionActionType.Post)], ConnectionProvider.IconName);
    }

    /// <summary>
    /// Saves the settings and reloads the projects as tags with them.
    /// </summary>
    [HttpPost("settings")]
    public async Task<ConnectionAction> SaveSettings([FromBody] FreshBooksSettings settings, CancellationToken cancellationToken)
    {
        // The settings are committed inside this block, so the tag update below runs only once
        // they are stored.
        using (var updater = await appSettings.GetFreshBooksUpdaterAsync(multitenancySettings, cancellationToken))
        {
            updater.SetFreshBooksSettings(settings);
            await updater.CommitAsync(cancellationToken);
        }

        await tagCombinationsUpdater.UpdateFreshBooksServicesAsync(cancellationToken);
        return new ConnectionAction(null, ConnectionUrls.ConnectionsConfiguration, ConnectionActionType.Redirect);
    }

    /// <returns>Whether the sync ran: not while another one runs.</returns>
    [HttpPost("sync")]
    public Task<bool> Sync(CancellationToken cancellationToken) => syncService.SyncAsync(cancellationToken);

    [HttpGet("reports")]
    public Task<SyncReportsModel> GetSyncReports(CancellationToken cancellationToken) => syncReportService.GetSyncReportsAsync(cancellationToken);

    [HttpGet("reports/{id:int}")]
    public Task<SyncReportItemsModel> GetSyncReportItems(int id, CancellationToken cancellationToken) => syncReportService.GetSyncReportItemsAsync(id, cancellationToken);
}
