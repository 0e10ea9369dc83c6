/*
 * Serves the Jira plug-in's UI API under ui-api/plugins/jira, and every action needs a signed-in
 * user. Most actions call AssertAdministrator, which checks the ConfigurePlugins right only
 * without multitenancy; with it, any signed-in user may configure their own tenant. The sign-in
 * actions redirect to Jira, and Jira comes back to OAuthRedirect with a code and a state. The
 * state names the AuthenticationSessionService session that says whether this was a test, the
 * administrator or a user. Settings work goes to SettingsService, syncing to SyncService or
 * SyncScheduler, and reports to SyncReportService.
 */
using CyveTor.Server.Plugins.Jira.Authentication;
using CyveTor.Server.Plugins.Jira.Authentication.Models;
using CyveTor.Server.Plugins.Jira.Reporting;
using CyveTor.Server.Plugins.Jira.Reporting.Database;
using CyveTor.Server.Plugins.Jira.Settings;
using CyveTor.Server.Plugins.Jira.Sync;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.Plugins.Connections.Forms;
using Oblatix.CyveTor.Server.Plugins.Connections.SyncReports;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace CyveTor.Server.Plugins.Jira;

/// <summary>
/// The actions the Jira cards and forms name (<see cref="ConnectionUrls.ApiAction"/>): the
/// configuration, its test, the settings, the OAuth sign-ins and their redirect, the sync,
/// disconnect, remove and the sync reports. Without multitenancy all but the user's own sign-in
/// and disconnect are the administrator's.
/// </summary>
[Authorize]
[Route("ui-api/plugins/" + JiraPlugin.Id)]
public class JiraController(SettingsService settingsService, AuthenticationSessionService authenticationSessionService, JiraOAuthClient oAuthClient,
    SyncService syncService, SyncScheduler syncScheduler, SyncReportService syncReportService, ConnectionUrls connectionUrls,
    IAuthorizationTokenAccessor authorizationTokenAccessor, IMultitenancySettings multitenancySettings) : Controller
{
    [HttpGet("configure")]
    public Task<ConnectionForm> GetConfigurationForm()
    {
        AssertAdministrator();
        return settingsService.GetConfigurationFormAsync();
    }

    [HttpPost("configure")]
    public Task<ConnectionAction> Configure([FromBody] ConfigurationForm form, CancellationToken cancellationToken)
    {
        AssertAdministrator();
        return settingsService.SaveConfigurationFormAsync(ToConfiguration(form), cancellationToken);
    }

    [HttpPost("edit")]
    public Task<ConnectionAction> EditConfiguration([FromBody] ConfigurationForm form, CancellationToken cancellationToken)
    {
        AssertAdministrator();
        return settingsService.EditConfigurationFormAsync(ToConfiguration(form), cancellationToken);
    }

    /// <summary>
    /// Signs in to Jira with the configuration of the form, not saved; the redirect only checks
    /// that tokens are given.
    /// </summary>
    [HttpPost("testconnection")]
    public ConnectionAction TestConnection([FromBody] ConfigurationForm form)
    {
        AssertAdministrator();
        // The form carries no redirect URI, so one is built absolute from this request to bring
        // Jira back to the redirect action.
        var configuration = ToConfiguration(form) with { RedirectUri = Request.GetAbsoluteUrl(connectionUrls.RedirectUriEndpoint()) };
        // The session holds the unsaved configuration, and its flags mark it as a test.
        // OAuthRedirect then only exchanges the code and returns to the configuration form, so
        // nothing from the form is stored.
        return new ConnectionAction("test", authenticationSessionService.StartSession(new AuthenticationSession(configuration, true, true)), ConnectionActionType.Redirect);
    }

    [HttpGet("settings")]
    public Task<object> GetSettingsForm(CancellationToken cancellationToken)
    {
        AssertAdministrator();
        return settingsService.GetSettingsFormAsync(cancellationToken);
    }

    [HttpPost("settings")]
    public Task<ConnectionAction> SaveSettings([FromBody] SettingsForm form)
    {
        AssertAdministrator();
        return settingsService.SaveSettingsFormAsync(form);
    }

    [HttpGet("adminConnect")]
    public IActionResult AdminConnect()
    {
        AssertAdministrator();
        // The administrator's sign-in; with true the returned URI is for the administrator rather
        // than a user.
        return Redirect(settingsService.GetOAuthUri(true));
    }

    [HttpGet("oauth")]
    public IActionResult Connect() => Redirect(settingsService.GetOAuthUri(false));

    [HttpGet("redirect")]
    public async Task<IActionResult> OAuthRedirect(string code, string state, CancellationToken cancellationToken)
    {
        // A state with no session under way answers 404, so a forged or unknown state never
        // reaches the code exchange.
        var session = authenticationSessionService.EndSession(state) ?? throw new NotFoundException("No Jira sign-in under way with this state.");
        // The code is exchanged before the branches, so a failed exchange throws even for a test
        // sign-in.
        var credentials = await oAuthClient.ExchangeCodeAsync(session.Configuration, code, cancellationToken);
        if (session.IsTest)
            return Redirect(connectionUrls.ConnectionsConfigurationForm("configure"));
        if (session.IsAdmin)
        {
            // Administrator credentials are stored with whether this is Cloud. The return page is
            // the user's own connections with multitenancy, else the configuration's settings
            // form.
            await settingsService.SaveAdminDataAsync(credentials, session.Configuration.IsCloud);
            return Redirect(multitenancySettings.Enabled ? connectionUrls.MyConnectionsForm("settings") : connectionUrls.ConnectionsConfigurationForm("settings"));
        }

        // A false result sends the user back with the jira.alreadyConnected error in the query
        // string.
        return Redirect(await settingsService.TryGetAndSaveUsersDataAsync(credentials) ? ConnectionUrls.MyConnections : ConnectionUrls.MyConnections + "?error=jira.alreadyConnected");
    }

    /// <summary>
    /// Syncs the tenant's time with multitenancy, else every user's.
    /// </summary>
    [HttpPost("sync")]
    public async Task<ConnectionAction> Sync()
    {
        AssertAdministrator();
        // With multitenancy only the current tenant is synced; without it the scheduler syncs
        // everyone.
        await (multitenancySettings.Enabled ? syncService.SyncActivitiesToJira() : syncScheduler.SyncAllAsync());
        return new ConnectionAction("synced", multitenancySettings.Enabled ? ConnectionUrls.MyConnections : ConnectionUrls.ConnectionsConfiguration, ConnectionActionType.Get);
    }

    [HttpPost("disconnect")]
    public Task<ConnectionAction> Disconnect() => settingsService.DisconnectUserAsync();

    [HttpPost("remove")]
    public Task<ConnectionAction> Remove(CancellationToken cancellationToken)
    {
        AssertAdministrator();
        return settingsService.RemovePluginConfigurationAndAllDataAsync(cancellationToken);
    }

    [HttpGet("reports")]
    public Task<SyncReportsModel> GetSyncReports(CancellationToken cancellationToken)
    {
        AssertAdministrator();
        return syncReportService.GetSyncReportsAsync(cancellationToken);
    }

    [HttpGet("reports/{id:int}")]
    public async Task<JiraSyncReport> GetSyncReport(int id, CancellationToken cancellationToken)
    {
        AssertAdministrator();
        return await syncReportService.GetSyncReportAsync(id, cancellationToken) ?? throw new NotFoundException($"No Jira sync report {id}.");
    }

    /// <summary>
    /// The redirect URI stays null here; only TestConnection fills it in.
    /// </summary>
    private static Configuration ToConfiguration(ConfigurationForm form) => new(form.ClientId, form.ClientSecret, form.IsCloud, form.ServerUrl, null);

    private void AssertAdministrator()
    {
        // With multitenancy there is no check beyond the sign-in the Authorize attribute already
        // demands.
        if (!multitenancySettings.Enabled)
            authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigurePlugins);
    }
}
