/*
 * Drives the Asana connection pages: builds the configuration and settings forms from translations
 * and stored values, saves their input, starts OAuth sessions, stores tokens and user links, and
 * deletes plugin data. Configuration is written only to the global scope, while settings and the
 * admin user go to the plain updater when multitenancy is on and to the global scope otherwise.
 * The expected order is save configuration, then connect an admin through OAuth, then edit
 * settings. The settings form appears only once an admin refresh token exists, and otherwise an
 * OAuth redirect is returned. Changing client credentials wipes every stored per-user Asana link.
 */
using CyveTor.Server.Plugins.Asana.Authentication;
using CyveTor.Server.Plugins.Asana.DataAccess;
using CyveTor.Server.Plugins.Asana.DataAccess.Models;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.Plugins.Connections.Forms;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace CyveTor.Server.Plugins.Asana.Settings;

/// <summary>
/// Holds no state of its own; the methods read a fresh snapshot from globalAppSettings on each
/// call.
/// </summary>
public class SettingsService(
    GlobalAppSettings globalAppSettings,
    AuthenticationSessionService authenticationSessionService,
    IHttpContextAccessor httpContextAccessor,
    ConnectionUrls connectionUrls,
    IPluginSecretProtector secretProtector,
    TranslationCache translationCache,
    WebHostConfiguration configuration,
    IMultitenancySettings multitenancySettings,
    ILogger<SettingsService> logger,
    IUserAccessor userAccessor,
    StartingTagsValidator startingTagsValidator,
    IUserDatabase userDatabase,
    DataProvider dataProvider,
    AsanaTagCombinationsUpdater tagCombinationsUpdater,
    TagCombinationsCache tagCombinationsCache,
    LongRunningTaskRunner longRunningTaskRunner)
{
    public static readonly string SourceName = "CyveTor/Asana";
    /// <summary>
    /// Form field ids; SettingsCheckboxFormId doubles as the dependency key of the closed-days
    /// input and of the single-workspace list.
    /// </summary>
    public static readonly string SettingsCheckboxFormId = "showClosed";
    public static readonly string SettingsCheckboxOptionFormId = "closedWithinDays";
    public static readonly string SettingsAssignedFormId = "assigned";
    public static readonly string SettingsStartingTagsFormId = "startingTags";
    public static readonly string SettingsWorkspaceListFormId = "selectedWorkspace";
    public static readonly string ConfigurationHelpLink = "https://docs.timetracker.example/docs/server/administration/configuration/asana";
    public static readonly string SettingsHelpLink = "https://docs.timetracker.example/server/administration/configuration/asana#connection-settings";

    /// <summary>
    /// Used when the closed-days value is missing, both for display and on save, where stored
    /// values are also clamped to 1..365.
    /// </summary>
    private const int DefaultClosedWithinDays = 30;

    /// <summary>
    /// Needs a live request because the listed redirect URIs are derived from it; client id and
    /// secret are prefilled with the values read back through the secret protector, or left empty
    /// when nothing is stored.
    /// </summary>
    public async Task<ConnectionForm> GetConfigurationFormAsync()
    {
        if (httpContextAccessor.HttpContext is null)
        {
            throw new InvalidOperationException("HttpContext not set");
        }

        var translation = await translationCache.GetTranslationAsync().ConfigureAwait(false);
        var asanaConfiguration = globalAppSettings.GetSnapshot().GetAsanaConfiguration(secretProtector);

        var httpRequest = httpContextAccessor.HttpContext.Request;
        // Candidate absolute URLs of the redirect endpoint, built from the request and host
        // configuration, shown so the admin can register them with Asana.
        string[] possibleRedirectUris = httpRequest.GetPossibleUrls(configuration, connectionUrls.RedirectUriEndpoint());

        var fields = new ConnectionField[]
        {
            new ConnectionInputField(
                "clientId",
                ConnectionInputField.TypeString,
                translation.Mapper["asana.clientId"],
                Value: asanaConfiguration?.ClientId
            ),
            new ConnectionInputField(
                "clientSecret",
                ConnectionInputField.TypeString,
                translation.Mapper["asana.clientSecret"],
                Value: asanaConfiguration?.ClientSecret
            ),
            new ConnectionLabelsField(
                "redirectUris",
                translation.Mapper["asana.redirectUris"],
                Values: possibleRedirectUris,
                HelpText: translation.Mapper["asana.redirectUrisHelp"]
                )
        };
        // Test and save post the form to API actions; cancel only redirects back to the
        // connections page.
        var actions = new ConnectionAction[]
        {
            new ConnectionAction(
                translation.Mapper["asana.testConfiguration"],
                connectionUrls.ApiAction("testconnection"),
                ConnectionActionType.FormMethod),
            new ConnectionAction(
                translation.Mapper["save"],
                connectionUrls.ApiAction("configure"),
                ConnectionActionType.FormMethod),
            new ConnectionAction(
                translation.Mapper["cancel"],
                ConnectionUrls.ConnectionsConfiguration,
                ConnectionActionType.Redirect)
        };
        return new(
            $"{translation.Mapper.GetValueOrDefault(SourceName)} - {translation.Mapper.GetValueOrDefault("configuration")}",
            ConfigurationHelpLink,
            fields,
            actions,
            AsanaPlugin.IconName);
    }

    /// <summary>
    /// Returns either a ConnectionForm or, when no admin refresh token is stored or anything below
    /// throws, the admin OAuth redirect action, hence the object return type.
    /// </summary>
    public async Task<object> GetSettingsFormAsync(CancellationToken cancellationToken)
    {
        var snapshot = globalAppSettings.GetSnapshot();
        var settings = snapshot.GetAsanaSettings();
        var adminUser = snapshot.GetAsanaAdminUser(secretProtector);

        try
        {
            if (adminUser?.RefreshToken is not null)
            {
                var workspacesWithSelected = await GetAuthUserWorkspaces(settings?.SelectedWorkspaceId, cancellationToken)
                    .ToArrayAsync(cancellationToken);

                var workspaceOptions = workspacesWithSelected.Select(workspace => new ConnectionOption(workspace.Name, workspace.Id)).ToArray();
                // Picks the checked workspace, else the first; with zero workspaces First throws
                // and the catch turns that into the OAuth redirect.
                var selectedWorkspaceId = workspacesWithSelected.SingleOrDefault(x => x.IsChecked)?.Id ?? workspacesWithSelected.First().Id;

                var translation = await translationCache.GetTranslationAsync().ConfigureAwait(false);
                var title = translation.Mapper[SourceName] + " - " + translation.Mapper.GetValueOrDefault("settings");

                var adminUserField = new ConnectionLabelsField("adminUser", translation.Mapper["asana.authenticatedUser"],
                    null, null, [adminUser.Username],
                    new ConnectionAction(translation.Mapper["asana.changeUser"], connectionUrls.ApiAction("adminConnect"),
                        ConnectionActionType.ApiRedirect), translation.Mapper["asana.authenticatedUserHelp"]);


                // Only a single workspace gives the list a dependency on the showClosed field, and
                // that workspace stays preselected through selectedWorkspaceId.
                var workspaceField = new ConnectionRadio(SettingsWorkspaceListFormId,
                    translation.Mapper["asana.availableWorkspaces"],
                    workspacesWithSelected.Length == 1 ? SettingsCheckboxFormId : null,
                    workspacesWithSelected.Length == 1 ? "xxxx" : null, // hide field, value not important
                    workspaceOptions,
                    selectedWorkspaceId
                   );

                var showClosedField = new ConnectionRadio(SettingsCheckboxFormId,
                    translation.Mapper["asana.tasksClosedWithinDays"],
                    null,
                    null,
                    [
                        new ConnectionOption(translation.Mapper["yes"], true),
                        new ConnectionOption(translation.Mapper["no"], false)
                    ],
                    settings?.ShowClosed ?? false);

                // The input depends on the showClosed field; the pattern is true when settings or
                // ClosedWithinDays is null, so 30 is shown, otherwise the stored number.
                var queryClosedIntervalField = new ConnectionInputField(SettingsCheckboxOptionFormId,
                    ConnectionInputField.TypeNumber, translation.Mapper["asana.closedWithinDays"],
                    SettingsCheckboxFormId,
                    true,
                    settings is not { ClosedWithinDays: not null }
                        ? DefaultClosedWithinDays.ToString()
                        : settings.ClosedWithinDays.ToString(), null);

                // With no stored settings "assigned only" is preselected; the label wording
                // switches with multitenancy.
                var showOnlyAssignedField = new ConnectionRadio(SettingsAssignedFormId, translation.Mapper["asana.showTasks"], null, null,
                    [
                        new ConnectionOption(translation.Mapper["asana.all"], false),
                        new ConnectionOption(translation.Mapper.GetValueOrDefault(multitenancySettings.Enabled
                            ? "asana.assignedToMe"
                            : "asana.assignedToUser"), true)
                    ], settings?.AssignedOnly ?? true);

                // Three cases: nothing saved yet shows "Asana", saved settings without tags show
                // an empty field, and stored tags ["Asana","Dev"] show "Asana, Dev".
                var startingTagsField = new ConnectionInputField(SettingsStartingTagsFormId, ConnectionInputField.TypeString,
                    translation.Mapper["asana.startingTags"],
                    Value: settings is null ? "Asana" : settings.StartingTags is null ? null : string.Join(", ", settings.StartingTags));

                return new ConnectionForm(title, SettingsHelpLink,
                    [adminUserField, workspaceField, showClosedField, queryClosedIntervalField, showOnlyAssignedField, startingTagsField],
                    [
                        new ConnectionAction(translation.Mapper["save"], connectionUrls.ApiAction("settings"), ConnectionActionType.FormMethod),
                        new ConnectionAction(translation.Mapper["cancel"],
                            multitenancySettings.Enabled ? ConnectionUrls.MyConnections : ConnectionUrls.ConnectionsConfiguration, ConnectionActionType.Redirect)
                    ],
                    AsanaPlugin.IconName
                );
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error checking Asana admin user");
        }

        // Reached when there is no admin token or after a logged failure; sends the admin through
        // OAuth.
        return GetOAuthUriAction(true);
    }

    /// <summary>
    /// When credentials are already stored and the id or secret differs, nothing is saved. The
    /// returned action points at the edit endpoint with a warning, and EditConfigurationFormAsync
    /// then deletes user data before saving.
    /// </summary>
    public async Task<ConnectionAction> SaveConfigurationFormAsync(Configuration configuration)
    {
        var snapshot = globalAppSettings.GetSnapshot();
        var savedConfiguration = snapshot.GetAsanaConfiguration(secretProtector);
        var savedSettingsGroup = snapshot.GetAsanaSettings();

        if (savedConfiguration?.ClientSecret is not null)
        {
            if (!savedConfiguration.ClientSecret.Equals(configuration.ClientSecret) ||
                !savedConfiguration.ClientId.Equals(configuration.ClientId))
            {
                var translation = await translationCache.GetTranslationAsync().ConfigureAwait(false);
                var errorMessage = translation.Mapper.GetValueOrDefault("asana.saveConfigurationWarning") ?? "Client ID and/or Client secret changed. All user data will be deleted. Are you sure?";

                return new("from save to edit", connectionUrls.EditConfiguration(), ConnectionActionType.FormMethod, errorMessage);
            }
        }

        await SaveConfigurationAsync(configuration).ConfigureAwait(false);

        // No stored settings means first-time setup, so the flow continues to the admin OAuth
        // connect.
        if (savedSettingsGroup is null)
        {
            //connect admin user
            return new ConnectionAction(
                "from save",
                connectionUrls.ApiAction("adminConnect"),
                ConnectionActionType.ApiRedirect);
        }

        return new("from save", ConnectionUrls.ConnectionsConfiguration, ConnectionActionType.Redirect);
    }

    /// <summary>
    /// A tag validation failure saves nothing and returns an action without a URL whose error is
    /// attached to the startingTags field.
    /// </summary>
    public async Task<ConnectionAction> SaveSettingsFormAsync(SettingsForm form)
    {
        var translation = await translationCache.GetTranslationAsync().ConfigureAwait(false);

        if (!ValidateStartingTags(form.StartingTags, out var errorTranslationKey))
        {
            return new ConnectionAction("settings error", null, errorMessages:
                [new(SettingsStartingTagsFormId, translation.Mapper[errorTranslationKey])]);
        }

        // Multitenant installs write to the plain updater, the others to the global scope,
        // matching SaveAdminAccessTokenAsync.
        var updater = multitenancySettings.Enabled
            ? await globalAppSettings.GetUpdaterAsync().ConfigureAwait(false)
            : await globalAppSettings.GetUpdaterForGlobalScopeAsync().ConfigureAwait(false);

        using (updater)
        {
            // Days are kept only when ShowClosed is true: a missing value becomes 30, then it is
            // clamped to 1..365, e.g. 0 → 1, 500 → 365, 45 → 45; otherwise null is stored.
            updater.SetAsanaSettings(new AsanaSettings(form.SelectedWorkspace, form.ShowClosed,
                form.ShowClosed == true ? (form.ClosedWithinDays ?? DefaultClosedWithinDays) switch { > 365 => 365, < 1 => 1, var value => value } : null,
                form.Assigned,
                SplitStringOrNull(form.StartingTags)));

            // Committed first, so the tag-combination update and the background task run after the
            // new settings are stored.
            await updater.CommitAsync().ConfigureAwait(false);

            await tagCombinationsUpdater.UpdateAsanaTasksAsync().ConfigureAwait(false);

            // Not awaited; the redirect is returned while the task fetch continues through the
            // runner.
            StartAndForget();

            return new ConnectionAction("save settings",
                multitenancySettings.Enabled ? ConnectionUrls.MyConnections : ConnectionUrls.ConnectionsConfiguration, ConnectionActionType.Redirect);
        }

    }

    /// <summary>
    /// Queues a background job under the current user's id that rebuilds the tenant's stored tag
    /// combinations, passing the runner's cancellation token through.
    /// </summary>
    private void StartAndForget()
    {
        longRunningTaskRunner.StartAndForget(userAccessor.User.UserId, "Asana/getTasks",
            "asana.gettingTasks",
            "asana.errorGettingTasks", null, ct => tagCombinationsUpdater.InitStoredTagCombinationForTenantAsync(ct));
    }

    /// <summary>
    /// Returns true with a null key, or false with the validator's key. Empty input is accepted
    /// without the validator only when settings already exist and hold no tags. On a first save,
    /// empty input still goes to the validator.
    /// </summary>
    private bool ValidateStartingTags(string? startingTags, [NotNullWhen(false)] out string? errorTranslationKey)
    {
        errorTranslationKey = null;

        var savedSettings = globalAppSettings.GetSnapshot().GetAsanaSettings();

        var startingTagsSplit = SplitStringOrNull(startingTags);

        if (savedSettings is not null && savedSettings.StartingTags is null && startingTagsSplit is null)
        {
            return true;
        }

        if (startingTagsValidator.Validate(AsanaPlugin.Id, startingTagsSplit, out var key))
        {
            return true;
        }

        errorTranslationKey = key;

        return false;
    }

    /// <summary>
    /// Null for null or blank input; otherwise trims and splits on commas, dropping empty parts,
    /// e.g. " a, ,b " → ["a","b"], while ", ," yields an empty array, not null.
    /// </summary>
    private string[]? SplitStringOrNull(string? input)
    {
        if (input is null || input.Trim().IsNullOrEmpty())
        {
            return null;
        }

        return input.Trim().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    public ConnectionAction GetOAuthUriAction(bool isAdminSession)
    {
        return new("OAuthUri", GetOAuthUri(isAdminSession),
            ConnectionActionType.Redirect);
    }

    /// <summary>
    /// Throws without an HTTP context or without stored client id and secret. The redirect URI is
    /// the configured one or, when unset, the absolute URL of the redirect endpoint for this
    /// request. The `with` copy leaves the stored configuration unchanged. The returned string
    /// comes from StartSession, which also receives the isAdminSession flag.
    /// </summary>
    public string GetOAuthUri(bool isAdminSession)
    {
        if (httpContextAccessor.HttpContext is null)
        {
            throw new InvalidOperationException("HttpContext not set");
        }

        var asanaConfiguration = globalAppSettings.GetSnapshot().GetAsanaConfiguration(secretProtector);

        if (asanaConfiguration?.ClientId is null || asanaConfiguration.ClientSecret is null)
        {
            throw new ArgumentException("Configuration for Asana not set");
        }

        return authenticationSessionService.StartSession(new(
            asanaConfiguration with
            {
                RedirectUri = asanaConfiguration.RedirectUri ??
                              httpContextAccessor.HttpContext.Request.GetAbsoluteUrl(connectionUrls.RedirectUriEndpoint())
            },
            isAdminSession));
    }

    /// <summary>
    /// Stores the admin's email and refresh token; in multitenant mode the same identity also
    /// becomes the user's Asana link before the single commit.
    /// </summary>
    public async Task SaveAdminAccessTokenAsync(AuthenticationTokens tokens)
    {
        var updater = multitenancySettings.Enabled
            ? await globalAppSettings.GetUpdaterAsync().ConfigureAwait(false)
            : await globalAppSettings.GetUpdaterForGlobalScopeAsync().ConfigureAwait(false);

        using (updater)
        {
            updater.SetAsanaAdminUser(new AdminUser(tokens.UserData.Email, tokens.RefreshToken), secretProtector);

            if (multitenancySettings.Enabled)
            {
                updater.SetAsanaUser(new AsanaUser(tokens.UserData.Id.ToString(), tokens.UserData.Email));
            }

            await updater.CommitAsync();
        }
    }

    /// <summary>
    /// Returns false without writing when another user already holds this Asana id; otherwise links
    /// it in the plain updater scope and returns true.
    /// </summary>
    public async Task<bool> TryAndSaveUsersDataAsync(string? id, string? email)
    {
        if (await CheckIfAsanaUserAlreadyExistsAsync(id!, CancellationToken.None).ConfigureAwait(false))
        {
            return false;
        }

        using var updater = await globalAppSettings.GetUpdaterAsync()
            .ConfigureAwait(false);

        updater.SetAsanaUser(new AsanaUser(id!, email!));
        await updater.CommitAsync();

        return true;
    }

    /// <summary>
    /// The duplicate check applies only without multitenancy; with it enabled any id is accepted.
    /// </summary>
    private async Task<bool> CheckIfAsanaUserAlreadyExistsAsync(string userId, CancellationToken cancellationToken)
    {
        if (multitenancySettings.Enabled)
        {
            return false;
        }

        // Reads each other user's own settings scope (the current user's own link is no duplicate).
        // The cost grows with the number of users.
        return (await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false))
            .Where(user => user.UserId != userAccessor.User.UserId)
            .Select(user => globalAppSettings.GetSnapshot(SettingsScopes.User(user.UserId)).GetAsanaUser())
            .Any(userData => userData?.Id == userId);
    }

    /// <summary>
    /// Per-user links are removed first, then the configuration group and the stored tag
    /// combinations.
    /// </summary>
    public async Task<ConnectionAction> RemovePluginConfigurationAndAllDataAsync(CancellationToken cancellationToken)
    {
        await RemovePluginUsersDataAsync(cancellationToken).ConfigureAwait(false);
        await RemoveConfigurationAsync().ConfigureAwait(false);

        return new ConnectionAction("remove all", null, ConnectionActionType.Delete);
    }

    /// <summary>
    /// Used after the credential-change warning: deletes user links, saves the new credentials and
    /// sends the admin through OAuth again.
    /// </summary>
    public async Task<ConnectionAction> EditConfigurationFormAsync(Configuration configuration, CancellationToken cancellationToken)
    {
        // delete all users data
        await RemovePluginUsersDataAsync(cancellationToken).ConfigureAwait(false);

        await SaveConfigurationAsync(configuration).ConfigureAwait(false);

        return new ConnectionAction(
            "from save",
            connectionUrls.ApiAction("adminConnect"),
            ConnectionActionType.ApiRedirect);
    }

    /// <summary>
    /// Deletes the Asana group in the plain updater's scope; only in multitenant mode are that
    /// user's tag combinations also dropped.
    /// </summary>
    public async Task<ConnectionAction> DisconnectUserAsync()
    {
        using var updater = await globalAppSettings.GetUpdaterAsync()
            .ConfigureAwait(false);

        updater.DeleteAsana();
        await updater.CommitAsync().ConfigureAwait(false);

        if (multitenancySettings.Enabled)
        {
            await tagCombinationsCache.DeleteFromCacheAndDatabaseAsync(userAccessor.User.UserId).ConfigureAwait(false);
        }

        return new ConnectionAction("disconnected", null, ConnectionActionType.Delete);
    }

    /// <summary>
    /// Loads all workspaces before yielding. A sole workspace is always checked. With several, only
    /// the one matching the saved id is checked, and none is checked when no id is saved, which
    /// lets the form fall back to the first.
    /// </summary>
    private async IAsyncEnumerable<SettingsWorkspace> GetAuthUserWorkspaces(string? selectedWorkSpaceId, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var workspaces = await dataProvider.GetWorkspacesAsync(cancellationToken).ToArrayAsync(cancellationToken).ConfigureAwait(false);

        if (workspaces.Length == 1)
        {
            yield return SettingsWorkspace.CreateFromWorkspace(workspaces[0]) with { IsChecked = true };
            yield break;
        }

        foreach (var workspace in workspaces)
        {
            var settingsWorkspace = SettingsWorkspace.CreateFromWorkspace(workspace);
            yield return selectedWorkSpaceId is null
                ? settingsWorkspace
                : settingsWorkspace with { IsChecked = selectedWorkSpaceId == settingsWorkspace.Id };
        }
    }

    /// <summary>
    /// Always the global scope, even with multitenancy on.
    /// </summary>
    private async Task SaveConfigurationAsync(Configuration configuration)
    {
        var updater = await globalAppSettings.GetUpdaterForGlobalScopeAsync()
            .ConfigureAwait(false);

        using (updater)
        {
            updater.SetAsanaConfiguration(configuration, secretProtector);
            await updater.CommitAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Multitenant mode clears the current user's scope and that user's tag combinations; otherwise
    /// the global group is cleared and a null user id is passed for the tag combinations.
    /// </summary>
    private async Task RemoveConfigurationAsync()
    {
        var updater = multitenancySettings.Enabled
            ? await globalAppSettings.GetUpdaterAsync(SettingsScopes.User(userAccessor.User.UserId)).ConfigureAwait(false)
            : await globalAppSettings.GetUpdaterForGlobalScopeAsync().ConfigureAwait(false);

        using (updater)
        {
            updater.DeleteAsana();
            await updater.CommitAsync().ConfigureAwait(false);

            await tagCombinationsCache.DeleteFromCacheAndDatabaseAsync(multitenancySettings.Enabled ? userAccessor.User.UserId : null).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Multitenant mode looks only at the current user, otherwise at all users. Only users that
    /// have an Asana link get their group deleted, each through its own updater and commit.
    /// </summary>
    private async Task RemovePluginUsersDataAsync(CancellationToken cancellationToken)
    {
        var users = multitenancySettings.Enabled
            ? await userDatabase.GetAsync(UserDatabaseQuery.All.WithUserId(userAccessor.User.UserId), cancellationToken)
            : await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);

        foreach (var user in users)
        {
            if (globalAppSettings.GetSnapshot(SettingsScopes.User(user.UserId)).GetAsanaUser() is not null)
            {
                var updater = await globalAppSettings
                    .GetUpdaterAsync(SettingsScopes.User(user.UserId), CancellationToken.None)
                    .ConfigureAwait(false);

                using (updater)
                {
                    updater.DeleteAsana();
                    await updater.CommitAsync().ConfigureAwait(false);
                }
            }
        }

    }
}
