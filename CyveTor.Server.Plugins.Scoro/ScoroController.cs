/*
 * Serves the Scoro plug-in's forms and actions as descriptions the UI renders; each form lists its
 * input fields and the actions that post them back or navigate away. Administrator endpoints check
 * the ConfigurePlugins right first and write global settings through scoped updaters, while the
 * sign-in endpoints write the current user's settings. A form error comes back as a
 * ConnectionAction with no label, carrying the translated message for one field. A success comes
 * back as an action that sends the UI on to the next page.
 */
using CyveTor.Server.Plugins.Scoro.DataAccess;
using CyveTor.Server.Plugins.Scoro.Reporting;
using CyveTor.Server.Plugins.Scoro.Settings;
using CyveTor.Server.Plugins.Scoro.Sync;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Plugins;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.Plugins.Connections.Forms;
using Oblatix.CyveTor.Server.Plugins.Connections.SyncReports;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.TimeProviders;

namespace CyveTor.Server.Plugins.Scoro;

/// <summary>
/// Scoro's forms and actions: the administrator configures the company id, subdomain and API key
/// (tested first), the settings, runs a sync and reads the reports; a user signs in to Scoro.
/// </summary>
[Authorize]
[Route("ui-api/plugins/scoro")]
public class ScoroController(GlobalAppSettings appSettings, IPluginSecretProtector secretProtector, ConnectionUrls connectionUrls, DataProvider dataProvider,
    ScoroTagCombinationsUpdater tagCombinationsUpdater, SyncService syncService, SyncReportService syncReportService,
    StartingTagsValidator startingTagsValidator, TranslationCache translationCache, IAuthorizationTokenAccessor authorizationTokenAccessor,
    IUserAccessor userAccessor, ILogger<ScoroController> logger) : Controller
{
    /// <summary>
    /// Fields are prefilled from the stored configuration and stay empty when Scoro has not been
    /// configured yet.
    /// </summary>
    [HttpGet("configure")]
    public async Task<ConnectionForm> GetConfigurationForm(CancellationToken cancellationToken)
    {
        // Every administrator endpoint starts with this check. GetSignInForm, SignIn and
        // Disconnect rely only on the class-wide [Authorize] sign-in, since they act on the
        // caller's own settings.
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigurePlugins);
        var translation = await GetTranslationAsync(cancellationToken);
        var configuration = appSettings.GetSnapshot().GetScoroConfiguration(secretProtector);
        // The test action posts the form to testconnection, which saves nothing. The save action
        // posts it to configure, which tests the key again before storing anything.
        return new ConnectionForm(translation["scoro.name"], null,
            [
                new ConnectionInputField("companyId", ConnectionInputField.TypeString, translation["scoro.companyId"], Value: configuration?.CompanyId),
                new ConnectionInputField("subDomain", ConnectionInputField.TypeString, translation["scoro.subDomain"], Value: configuration?.SubDomain),
                new ConnectionInputField("apiKey", ConnectionInputField.TypeString, translation["scoro.apiKey"], Value: configuration?.ApiKey)
            ],
            [
                new ConnectionAction(translation["scoro.testConfiguration"], connectionUrls.ApiAction("testconnection"), ConnectionActionType.Post),
                new ConnectionAction(translation["scoro.save"], connectionUrls.ApiAction("configure"), ConnectionActionType.Post),
                new ConnectionAction(translation["cancel"], ConnectionUrls.ConnectionsConfiguration, ConnectionActionType.Get)
            ], ScoroPlugin.IconName);
    }

    [HttpPost("testconnection")]
    public async Task<ConnectionAction> TestConfiguration([FromBody] Configuration configuration, CancellationToken cancellationToken)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigurePlugins);
        // A null test result means the key worked, so a message-only action reporting success is
        // returned instead.
        return await TestApiKeyAsync(configuration, cancellationToken) ?? new ConnectionAction((await GetTranslationAsync(cancellationToken))["scoro.apiKeyOk"]);
    }

    /// <summary>
    /// Saves a configuration whose key passes the test; the first one also starts the syncs from
    /// today. Then goes on to the settings.
    /// </summary>
    [HttpPost("configure")]
    public async Task<ConnectionAction> SaveConfiguration([FromBody] Configuration configuration, CancellationToken cancellationToken)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigurePlugins);
        // The key is tested before anything is written, so a configuration that fails the test is
        // never stored.
        if (await TestApiKeyAsync(configuration, cancellationToken) is { } error)
            return error;
        using (var updater = await appSettings.GetUpdaterForGlobalScopeAsync(cancellationToken))
        {
            updater.SetScoroConfiguration(configuration, secretProtector);
            // Only the first save sets the start date; later saves keep the earlier date.
            if (updater.GetScoroSyncStartDate() is null)
                updater.SetScoroSyncStartDate(Clock.Today());
            // The configuration and the start date are committed together, and the updater is
            // disposed after the commit.
            await updater.CommitAsync(cancellationToken);
        }
        // The action has no label, so the UI goes straight on to the settings form.
        return new ConnectionAction(null, connectionUrls.ConnectionsConfigurationForm("settings"), ConnectionActionType.Get);
    }

    [HttpGet("settings")]
    public async Task<ConnectionForm> GetSettingsForm(CancellationToken cancellationToken)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigurePlugins);
        var translation = await GetTranslationAsync(cancellationToken);
        // When no settings are stored, the days field stays empty and the default starting tags
        // are shown, joined with a comma and a space.
        var settings = appSettings.GetSnapshot().GetScoroSettings();
        return new ConnectionForm(translation["scoro.name"], null,
            [
                new ConnectionInputField("resolvedWithinDays", ConnectionInputField.TypeNumber, translation["scoro.resolvedWithinDays"], Value: settings?.ResolvedWithinDays?.ToString()),
                new ConnectionInputField("startingTags", ConnectionInputField.TypeString, translation["scoro.startingTags"],
                    Value: string.Join(", ", settings?.StartingTags ?? ScoroSettings.DefaultStartingTags))
            ],
            [
                new ConnectionAction(translation["scoro.save"], connectionUrls.ApiAction("settings"), ConnectionActionType.Post),
                new ConnectionAction(translation["cancel"], ConnectionUrls.ConnectionsConfiguration, ConnectionActionType.Get)
            ], ScoroPlugin.IconName);
    }

    /// <summary>
    /// Saves the settings and offers the tasks they choose as tags at once.
    /// </summary>
    [HttpPost("settings")]
    public async Task<ConnectionAction> SaveSettings([FromBody] SettingsForm form, CancellationToken cancellationToken)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigurePlugins);
        // A missing field is split as empty text, so it is handled the same as a cleared field.
        var startingTags = PluginStartingTagsHelper.SplitStringOrNull(form.StartingTags ?? "");
        // On failure the translated error appears at the startingTags field and nothing is saved.
        if (!startingTagsValidator.Validate(ScoroPlugin.Id, startingTags, out var errorKey))
            return new ConnectionAction(null, errorMessages: [new ConnectionFormError("startingTags", (await GetTranslationAsync(cancellationToken))[errorKey])]);
        using (var updater = await appSettings.GetUpdaterForGlobalScopeAsync(cancellationToken))
        {
            updater.SetScoroSettings(new ScoroSettings(form.ResolvedWithinDays, startingTags));
            await updater.CommitAsync(cancellationToken);
        }
        // The refresh runs after the commit, so if it throws, the new settings stay saved.
        await tagCombinationsUpdater.UpdateScoroTasksAsync(cancellationToken);
        return new ConnectionAction(null, ConnectionUrls.ConnectionsConfiguration, ConnectionActionType.Get);
    }

    [HttpGet("connect")]
    public async Task<ConnectionForm> GetSignInForm(CancellationToken cancellationToken)
    {
        // Needs only a signed-in caller, so any user can open this form.
        var translation = await GetTranslationAsync(cancellationToken);
        return new ConnectionForm(translation["scoro.name"], null,
            [
                new ConnectionInputField("account", ConnectionInputField.TypeString, translation["scoro.account"]),
                new ConnectionInputField("password", ConnectionInputField.TypeString, translation["password"])
            ],
            [
                new ConnectionAction(translation["scoro.connect"], connectionUrls.ApiAction("connect"), ConnectionActionType.Post),
                new ConnectionAction(translation["cancel"], ConnectionUrls.MyConnections, ConnectionActionType.Get)
            ], ScoroPlugin.IconName);
    }

    /// <summary>
    /// Signs the current user in to Scoro and keeps the Scoro user in the user's settings.
    /// </summary>
    [HttpPost("connect")]
    public async Task<ConnectionAction> SignIn([FromBody] SignInForm form, CancellationToken cancellationToken)
    {
        DataAccess.Models.UserToken token;
        try
        {
            // Only an HttpRequestException counts as a failed sign-in; other errors propagate to
            // the caller.
            token = await dataProvider.AuthenticateAsync(form.Account, form.Password, cancellationToken);
        }
        catch (HttpRequestException e)
        {
            logger.LogInformation(e, "Scoro sign-in of {Account} failed", form.Account);
            // The failure is shown at the password field, and the log names the account but not
            // the password.
            return new ConnectionAction(null, errorMessages: [new ConnectionFormError("password", (await GetTranslationAsync(cancellationToken))["scoro.signInFailed"])]);
        }
        // Only the Scoro user id and the account name are kept; the token itself is not stored.
        await SetScoroUserAsync(new ScoroUser(token.UserId, form.Account), cancellationToken);
        return new ConnectionAction(null, ConnectionUrls.MyConnections, ConnectionActionType.Get);
    }

    [HttpPost("disconnect")]
    public async Task<ConnectionAction> Disconnect(CancellationToken cancellationToken)
    {
        // Clearing the user removes the connection card, and ConnectionProvider offers the sign-in
        // again as long as Scoro stays configured.
        await SetScoroUserAsync(null, cancellationToken);
        return new ConnectionAction(null, ConnectionUrls.MyConnections, ConnectionActionType.Get);
    }

    [HttpPost("sync")]
    public async Task<ConnectionAction> Sync(CancellationToken cancellationToken)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigurePlugins);
        // The whole sync runs inside the request and is the same sync the scheduler runs every
        // hour; afterwards the UI opens the reports.
        await syncService.SyncAsync(cancellationToken);
        return new ConnectionAction(null, connectionUrls.SyncReports(), ConnectionActionType.Get);
    }

    [HttpGet("reports")]
    public Task<SyncReportsModel> GetSyncReports(CancellationToken cancellationToken)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigurePlugins);
        // After the rights check, the report list and report items are passed straight through to
        // SyncReportService.
        return syncReportService.GetSyncReportsAsync(cancellationToken);
    }

    [HttpGet("reports/{id:int}")]
    public Task<SyncReportItemsModel> GetSyncReportItems(int id, CancellationToken cancellationToken)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigurePlugins);
        return syncReportService.GetSyncReportItemsAsync(id, cancellationToken);
    }

    /// <summary>
    /// Null when the key reads the company's data; else the error to show at the key.
    /// </summary>
    private async Task<ConnectionAction?> TestApiKeyAsync(Configuration configuration, CancellationToken cancellationToken)
    {
        try
        {
            // Tests the submitted values, not the stored ones, so a new key can be tried before it
            // is saved.
            await dataProvider.TestApiKeyAuthentication(configuration.CompanyId, configuration.ApiKey, configuration.SubDomain, cancellationToken);
            return null;
        }
        catch (HttpRequestException e)
        {
            logger.LogInformation(e, "Scoro API key test failed");
            // Any HttpRequestException is shown as a wrong key at the apiKey field; other
            // exceptions propagate.
            return new ConnectionAction(null, errorMessages: [new ConnectionFormError("apiKey", (await GetTranslationAsync(cancellationToken))["scoro.apiKeyWrong"])]);
        }
    }

    private async Task SetScoroUserAsync(ScoroUser? user, CancellationToken cancellationToken)
    {
        // Writes only the signed-in user's scope, so one user's Scoro sign-in does not affect any
        // other user.
        using var updater = await appSettings.GetUpdaterAsync(SettingsScopes.User(userAccessor.User.UserId), cancellationToken);
        updater.SetScoroUser(user);
        await updater.CommitAsync(cancellationToken);
    }

    /// <summary>
    /// Maps translation keys to texts; every form reads its labels from this map.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, string>> GetTranslationAsync(CancellationToken cancellationToken)
        => (await translationCache.GetTranslationAsync(cancellationToken: cancellationToken)).Mapper;
}
