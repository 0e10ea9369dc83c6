using CyveTor.Server.Plugins.Asana.Authentication;
using CyveTor.Server.Plugins.Asana.Settings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.Plugins.Connections.Forms;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace CyveTor.Server.Plugins.Asana;

/// <summary>
/// The actions Asana's forms and cards name: the app's configuration and its test, the
/// administrator's and a user's OAuth connect with its redirect, the settings, disconnect and remove.
/// </summary>
[Authorize]
[Route("ui-api/plugins/asana")]
public class AsanaController(
    SettingsService settingsService,
    AuthenticationSessionService authenticationSessionService,
    ServerAuthenticationService serverAuthenticationService,
    ConnectionUrls connectionUrls,
    IAuthorizationTokenAccessor authorizationTokenAccessor,
    IMultitenancySettings multitenancySettings) : Controller
{
    [HttpGet("configure")]
    public Task<ConnectionForm> GetConfigurationForm()
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigurePlugins);
        return settingsService.GetConfigurationFormAsync();
    }

    [HttpPost("configure")]
    public Task<ConnectionAction> SaveConfiguration([FromBody] Configuration configuration)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigurePlugins);
        return settingsService.SaveConfigurationFormAsync(configuration);
    }

    /// <summary>Saves a changed app after the warning; every user's connection is dropped.</summary>
    [HttpPost("edit")]
    public Task<ConnectionAction> EditConfiguration([FromBody] Configuration configuration, CancellationToken cancellationToken)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigurePlugins);
        return settingsService.EditConfigurationFormAsync(configuration, cancellationToken);
    }

    /// <summary>
    /// Signs in to Asana with the app of the form, not saved; the redirect only checks that tokens
    /// are given.
    /// </summary>
    [HttpPost("testconnection")]
    public ConnectionAction TestConnection([FromBody] Configuration configuration)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigurePlugins);
        configuration = configuration with { RedirectUri = Request.GetAbsoluteUrl(connectionUrls.RedirectUriEndpoint()) };
        return new ConnectionAction("test", authenticationSessionService.StartSession(new AuthenticationSession(configuration, true, true)), ConnectionActionType.Redirect);
    }

    [HttpGet("adminConnect")]
    public IActionResult AdminConnect()
    {
        AssertAdministrator();
        return Redirect(settingsService.GetOAuthUri(true));
    }

    /// <summary>A user connects their own Asana account.</summary>
    [HttpGet("oauth")]
    public IActionResult UserConnect() => Redirect(settingsService.GetOAuthUri(false));

    /// <summary>
    /// Where Asana sends the browser back: the code is exchanged for the account's tokens, only
    /// checked for a test (then back to the configuration), else kept as the administrator's (then
    /// on to the settings) or the user's. 409 when another user already connected that account.
    /// </summary>
    [HttpGet("redirect")]
    public async Task<IActionResult> OAuthRedirect(string code, string state)
    {
        var session = authenticationSessionService.EndSession(state);
        if (session is null)
            return BadRequest();

        var tokens = await serverAuthenticationService.GetTokensAsync(session, code);
        if (session.IsTest)
            return Redirect(connectionUrls.ConnectionsConfigurationForm("configure"));
        if (session.IsAdmin)
        {
            await settingsService.SaveAdminAccessTokenAsync(tokens);
            return Redirect(multitenancySettings.Enabled ? connectionUrls.MyConnectionsForm("settings") : connectionUrls.ConnectionsConfigurationForm("settings"));
        }

        return await settingsService.TryAndSaveUsersDataAsync(tokens.UserData.Id, tokens.UserData.Email)
            ? Redirect(ConnectionUrls.MyConnections)
            : Conflict();
    }

    /// <summary>The settings form, or the action starting the administrator's sign-in when none is connected.</summary>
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

    [HttpPost("disconnect")]
    public Task<ConnectionAction> Disconnect() => settingsService.DisconnectUserAsync();

    [HttpPost("remove")]
    public Task<ConnectionAction> Remove(CancellationToken cancellationToken)
    {
        AssertAdministrator();
        return settingsService.RemovePluginConfigurationAndAllDataAsync(cancellationToken);
    }

    /// <summary>With multitenancy each user is the administrator of their own tenant.</summary>
    private void AssertAdministrator()
    {
        if (!multitenancySettings.Enabled)
            authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigurePlugins);
    }
}
