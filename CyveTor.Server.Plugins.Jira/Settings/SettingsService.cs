/*
 * Manages the Jira plugin's connection setup and its stored settings. It builds the admin
 * configuration form and the settings form, saves what is submitted, stores the Jira accounts
 * fetched with OAuth tokens, and deletes Jira data on disconnect or reconfiguration. Reads come
 * from a snapshot of global app settings. Every write opens an updater (the tenant or user scope
 * when multitenancy is on, otherwise the global scope), applies changes, commits, and then
 * disposes it. Saving settings also reacts to sync-back being switched on or off: it sets or
 * clears the sync start date, clears sync reports, reschedules sync and starts a background
 * refresh of tag combinations.
 */
using System.Diagnostics.CodeAnalysis;
using CyveTor.Server.Plugins.Jira.Authentication;
using CyveTor.Server.Plugins.Jira.Authentication.Models;
using CyveTor.Server.Plugins.Jira.DataAccess;
using CyveTor.Server.Plugins.Jira.DataAccess.Models;
using CyveTor.Server.Plugins.Jira.Reporting.Database;
using CyveTor.Server.Plugins.Jira.Sync;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.Plugins;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.Plugins.Connections.Forms;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using TranslationServices = Oblatix.CyveTor.Server.TranslationServices;

namespace CyveTor.Server.Plugins.Jira.Settings;

/// <summary>
/// Serves the Jira connection endpoints. Shared state lives only in global app settings and the
/// injected caches, schedulers and databases, so each call reads fresh snapshots rather than
/// caching values in fields.
/// </summary>
public class SettingsService
{
    /// <summary>
    /// Used when resolved issues are shown but no day count was submitted, and as the prefilled
    /// value of the resolved-within-days field when none is stored.
    /// </summary>
    private const int DefaultResolvedWithinDays = 30;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly ConnectionUrls _connectionUrls;
    /// <summary>
    /// Passed to every read and write of the Jira configuration, admin user and per-user Jira
    /// documents, so those values always go through the same protector.
    /// </summary>
    private readonly IPluginSecretProtector _secretProtector;
    private readonly TranslationServices.TranslationCache _translationCache;
    private readonly WebHostConfiguration _configuration;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly DataProvider _dataProvider;
    private readonly AuthenticationSessionService _authenticationSessionService;
    private readonly ILogger<SettingsService> _logger;
    private readonly IUserAccessor _userAccessor;
    private readonly IUserDatabase _userDatabase;
    private readonly TagCombinationsCache _tagCombinationsCache;
    private readonly JiraTagCombinationsUpdater _tagCombinationsUpdater;
    private readonly SyncScheduler _syncScheduler;
    private readonly LongRunningTaskRunner _longRunningTaskRunner;
    private readonly StartingTagsValidator _startingTagsValidator;
    private readonly JiraSyncReportDatabase _syncReportDatabase;

    public SettingsService(
        IHttpContextAccessor httpContextAccessor,
        GlobalAppSettings globalAppSettings,
        ConnectionUrls connectionUrls,
        IPluginSecretProtector secretProtector,
        TranslationServices.TranslationCache translationCache,
        WebHostConfiguration configuration,
        IMultitenancySettings multitenancySettings,
        DataProvider dataProvider,
        AuthenticationSessionService authenticationSessionService,
        ILogger<SettingsService> logger,
        IUserAccessor userAccessor,
        IUserDatabase userDatabase,
        TagCombinationsCache tagCombinationsCache,
        JiraTagCombinationsUpdater tagCombinationsUpdater,
        JiraSyncReportDatabase syncReportDatabase,
        SyncScheduler syncScheduler,
        LongRunningTaskRunner longRunningTaskRunner,
        StartingTagsValidator startingTagsValidator)
    {
        _httpContextAccessor = httpContextAccessor;
        _globalAppSettings = globalAppSettings;
        _connectionUrls = connectionUrls;
        _secretProtector = secretProtector;
        _translationCache = translationCache;
        _configuration = configuration;
        _multitenancySettings = multitenancySettings;
        _dataProvider = dataProvider;
        _authenticationSessionService = authenticationSessionService;
        _logger = logger;
        _userAccessor = userAccessor;
        _userDatabase = userDatabase;
        _tagCombinationsCache = tagCombinationsCache;
        _tagCombinationsUpdater = tagCombinationsUpdater;
        _syncReportDatabase = syncReportDatabase;
        _syncScheduler = syncScheduler;
        _longRunningTaskRunner = longRunningTaskRunner;
        _startingTagsValidator = startingTagsValidator;
    }

    /// <summary>
    /// Also used as a translation key to build the titles of both forms.
    /// </summary>
    public static readonly string SourceName = "CyveTor/Jira";
    /// <summary>
    /// Field ids of the settings form. The resolved-within-days field names the checkbox id as the
    /// field it depends on, and the starting-tags id is the target of validation errors.
    /// </summary>
    public static readonly string SettingsCheckboxFormId = "showResolved";
    public static readonly string SettingsCheckboxOptionFormId = "resolvedWithinDays";
    public static readonly string SettingsAssignedFormId = "assigned";
    public static readonly string SettingsSyncToJiraFormId = "syncToJira";
    public static readonly string SettingsStartingTagsFormId = "startingTags";
    /// <summary>
    /// Shown as the help link in the header of the configuration form.
    /// </summary>
    public static readonly string ConfigurationHelpLink = "https://docs.timetracking.example/docs/server/administration/configuration/jira";

    /// <summary>
    /// Builds the admin form for OAuth client data. With no stored configuration, Jira Cloud is
    /// preselected and the text fields start empty.
    /// </summary>
    public async Task<ConnectionForm> GetConfigurationFormAsync()
    {
        // The redirect URI list below is derived from the current request, so a request context is
        // required.
        if (_httpContextAccessor.HttpContext == null)
        {
            throw new InvalidOperationException("HttpContext not set");
        }

        var translation = await _translationCache.GetTranslationAsync().ConfigureAwait(false);

        var settings = _globalAppSettings.GetSnapshot();
        var configuration = settings.GetJiraConfiguration(_secretProtector);

        // Decides whether the cloud/server radio gets extra arguments: with OpenIdConnect it
        // passes "clientId" and a fixed string as the third and fourth arguments; otherwise both
        // are null.
        var authenticationType = settings.AuthenticationType();

        return new ConnectionForm(
            translation.Mapper.GetValueOrDefault(SourceName) + " - " + translation.Mapper.GetValueOrDefault("configuration") + " ",
            ConfigurationHelpLink,
            [
                new ConnectionRadio(
                    "isCloud",
                    translation.Mapper["jira.connectTo"],
                    authenticationType == "OpenIdConnect" ? "clientId" : null,
                    authenticationType == "OpenIdConnect" ? "ofgmffdomvpo" : null,
                    [
                        new ConnectionOption(translation.Mapper["jira.jiraCloud"], true),
                        new ConnectionOption(translation.Mapper["jira.jiraServer"], false)
                    ],
                    configuration?.IsCloud ?? true,
                    null),
                new ConnectionInputField("serverUrl", ConnectionInputField.TypeString, translation.Mapper["jira.serverUrl"], "isCloud", false,
                    configuration?.ServerUrl),
                new ConnectionInputField("clientId", ConnectionInputField.TypeString, translation.Mapper["jira.clientId"], null, null,
                    configuration?.ClientId),
                new ConnectionInputField("clientSecret", ConnectionInputField.TypeString, translation.Mapper["jira.clientSecret"], null, null,
                    configuration?.ClientSecret),
                new ConnectionLabelsField(
                    "redirectUris",
                    translation.Mapper["jira.redirectUris"],
                    null,
                    null,
                    _httpContextAccessor.HttpContext.Request.GetPossibleUrls(_configuration, _connectionUrls.RedirectUriEndpoint()),
                    null,
                    translation.Mapper["jira.redirectUrisHelp"])
            ],
            [
                new ConnectionAction(translation.Mapper["jira.testConfiguration"], _connectionUrls.ApiAction("testconnection"), ConnectionActionType.Post),
                new ConnectionAction(translation.Mapper["save"], _connectionUrls.ApiAction("configure"), ConnectionActionType.Post),
                new ConnectionAction(translation.Mapper["cancel"], ConnectionUrls.ConnectionsConfiguration, ConnectionActionType.Get),
            ],
            JiraPlugin.IconName
        );
    }

    /// <summary>
    /// Saves the client configuration unless it would replace existing client credentials. In that
    /// case nothing is stored, and the caller receives a confirmation step that leads to the edit
    /// endpoint.
    /// </summary>
    public async Task<ConnectionAction> SaveConfigurationFormAsync(Configuration configuration, CancellationToken cancellationToken = default)
    {
        var settings = _globalAppSettings.GetSnapshot();
        var configurationOld = settings.GetJiraConfiguration(_secretProtector);
        var jiraSettings = settings.GetJiraSettings();

        // Applies only when a client secret is already stored. A changed secret or client ID
        // returns a Post action to the edit endpoint carrying a warning. Confirming it goes
        // through EditConfigurationFormAsync, which wipes user data before saving.
        if (configurationOld?.ClientSecret != null &&
            (!configurationOld.ClientSecret.Equals(configuration.ClientSecret)
             || !configurationOld.ClientId.Equals(configuration.ClientId)))
        {
            var translation = await _translationCache.GetTranslationAsync().ConfigureAwait(false);

            // The English text is the fallback when the translation has no entry for the key.
            var warningMessage = translation.Mapper.GetValueOrDefault("jira.saveConfigurationWarning") ??
                                 "Client ID and/or Client secret changed. All user data will be deleted. Are you sure?";

            return new ConnectionAction(
                "from save to edit",
                _connectionUrls.EditConfiguration(),
                ConnectionActionType.Post,
                warningMessage
            );
        }

        await SaveConfigurationAsync(configuration, cancellationToken).ConfigureAwait(false);

        // jiraSettings comes from the snapshot taken before the save. Null means the plugin has
        // never been set up, so the admin is sent to authenticate. Otherwise the flow returns to
        // the connections list.
        if (jiraSettings == null)
        {
            return new ConnectionAction("from save",
                _connectionUrls.ApiAction("adminConnect"),
                ConnectionActionType.Redirect);
        }

        return new ConnectionAction(
            "from save",
            ConnectionUrls.ConnectionsConfiguration,
            ConnectionActionType.Get);
    }

    /// <summary>
    /// Called after the admin's OAuth flow. It fetches the admin's Jira profile with the access
    /// token and cloud id, then stores it together with the refresh token. Both the access token
    /// and the cloud id are assumed non-null here.
    /// </summary>
    public async Task SaveAdminDataAsync(JiraCredentials credentials, bool isCloud)
    {
        // Getting the user's data.
        var user = await _dataProvider.GetUserDataAsync(credentials.AccessToken!, credentials.CloudId!).ConfigureAwait(false);

        // With multitenancy the default updater scope is used; otherwise the global scope, so one
        // admin serves the whole server.
        IGlobalAppSettingsUpdater updater;

        if (_multitenancySettings.Enabled)
        {
            updater = await _globalAppSettings.GetUpdaterAsync().ConfigureAwait(false);
        }
        else
        {
            updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync().ConfigureAwait(false);
        }

        using (updater)
        {
            // The stored username is the email when it is non-empty, otherwise the display name.
            // For example, an empty email with display name "A B" stores "A B".
            updater.SetJiraAdminUser(new AdminUser(
                    !user.EmailAddress.IsNullOrEmpty() ? user.EmailAddress ?? "" : user.DisplayName,
                    credentials.RefreshToken!,
                    credentials.CloudId,
                    user.JiraUserId), _secretProtector
            );

            // With multitenancy the admin also becomes the tenant's own Jira user, so no second
            // connect is needed.
            if (_multitenancySettings.Enabled)
            {
                updater.SetJiraUser(new JiraUserDocument(user.DisplayName, user.EmailAddress, user.JiraUserId, credentials.RefreshToken), _secretProtector);
            }

            await updater.CommitAsync();
        }
    }

    /// <summary>
    /// Returns either a ConnectionForm, when an admin refresh token is stored, or an OAuth
    /// ConnectionAction that starts admin authentication. Because of this, the return type is
    /// object.
    /// </summary>
    public async Task<object> GetSettingsFormAsync(CancellationToken cancellationToken)
    {
        var settings = _globalAppSettings.GetSnapshot();
        var jiraSettings = settings.GetJiraSettings();
        var adminUser = settings.GetJiraAdminUser(_secretProtector);
        try
        {
            // Without a refresh token there is no authenticated admin to show, so control falls
            // through to the OAuth action at the end.
            if (adminUser?.RefreshToken != null)
            {
                var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
                var title = translation.Mapper.GetValueOrDefault(SourceName) + " - " + translation.Mapper.GetValueOrDefault("settings") + " ";
                var adminUserField = new ConnectionLabelsField("adminUser",
                    translation.Mapper["jira.authenticatedUser"],
                    null,
                    null,
                    new string[1] { adminUser.Username },
                    new ConnectionAction(translation.Mapper["jira.changeUser"],
                        _connectionUrls.ApiAction("adminConnect"),
                        ConnectionActionType.Redirect),
                    translation.Mapper["jira.authenticatedUserHelp"]);
                var showResolvedField = new ConnectionRadio(SettingsCheckboxFormId,
                    translation.Mapper["jira.issuesResolvedWithinDays"], null, null,
                    new[]
                    {
                        new ConnectionOption(translation.Mapper["yes"], true),
                        new ConnectionOption(translation.Mapper["no"], false)
                    },
                    jiraSettings?.ShowResolved ?? false,
                    null);
                // The field is linked to the showResolved radio with the value true. With no
                // settings or no stored value it shows 30; otherwise it shows the stored number.
                var resolvedWithinDaysField = new ConnectionInputField(SettingsCheckboxOptionFormId,
                    ConnectionInputField.TypeNumber, translation.Mapper["jira.resolvedWithinDays"],
                    SettingsCheckboxFormId, true,
                    (jiraSettings == null || !jiraSettings.ResolvedWithinDays.HasValue
                        ? DefaultResolvedWithinDays.ToString()
                        : jiraSettings.ResolvedWithinDays.ToString()));
                // Defaults to "assigned only" when nothing is stored. Only the label of the second
                // option changes with multitenancy.
                var showIssues = new ConnectionRadio(SettingsAssignedFormId, translation.Mapper["jira.showIssues"],
                    null, null,
                    new[]
                    {
                        new ConnectionOption(translation.Mapper["jira.all"], false),
                        new ConnectionOption(
                            translation.Mapper.GetValueOrDefault(_multitenancySettings.Enabled
                                ? "jira.assignedToMe"
                                : "jira.assignedToUser"), true)
                    },
                    jiraSettings?.AssignedOnly ?? true,
                    null);
                var syncToJiraField = new ConnectionRadio(SettingsSyncToJiraFormId, translation.Mapper["jira.syncTagsBackToJira"],
                    null, null,
                    new[]
                    {
                        new ConnectionOption(translation.Mapper.GetValueOrDefault("yes"), true),
                        new ConnectionOption(translation.Mapper.GetValueOrDefault("no"), false)
                    },
                    jiraSettings?.SyncToJira ?? false,
                    null);
                var startingTags = translation.Mapper["jira.startingTags"];

                // The default must match field default, to be considered changed
                var startingTagsData = jiraSettings != null
                    ? jiraSettings.StartingTags != null ? string.Join(", ", jiraSettings.StartingTags) : null
                    : "Jira";

                var startingTagsForm = new ConnectionInputField(SettingsStartingTagsFormId,
                    ConnectionInputField.TypeString, startingTags, null, null,
                    startingTagsData);

                // Six fields in a fixed order. Cancel returns to the user's own connections when
                // multitenancy is on, otherwise to the admin connections list.
                return new ConnectionForm(title, null, new ConnectionField[]
                    {
                        adminUserField, showResolvedField, resolvedWithinDaysField, showIssues, syncToJiraField, startingTagsForm
                    },
                    new ConnectionAction[]
                    {
                        new(translation.Mapper["save"], _connectionUrls.ApiAction("settings"),
                            ConnectionActionType.Post),
                        new(translation.Mapper["cancel"],
                            _multitenancySettings.Enabled
                                ? ConnectionUrls.MyConnections
                                : ConnectionUrls.ConnectionsConfiguration, ConnectionActionType.Get),
                    }, JiraPlugin.IconName);
            }
        }
        catch (Exception e)
        {
            // Failures while building the form are logged and not rethrown. The caller then gets
            // the OAuth action, as if no admin were stored.
            _logger.LogError(e, "Error checking Jira admin user");
        }

        // Create auth session
        return GetOAuthUriAction(true);
    }

    /// <summary>
    /// Validates, stores the new settings, reacts to sync-back being turned on or off, and then
    /// returns to the connections list. All of this happens in that order.
    /// </summary>
    public async Task<ConnectionAction> SaveSettingsFormAsync(SettingsForm form)
    {
        var translation = await _translationCache.GetTranslationAsync().ConfigureAwait(false);

        // On invalid starting tags nothing is stored. The action carries only a field error whose
        // message is the translated key returned by validation.
        if (!ValidateStartingTags(form.StartingTags, out var errorTranslationKey))
        {
            return new ConnectionAction(
                "settings error",
                null,
                null,
                null,
                null,
                [
                    new ConnectionFormError(SettingsStartingTagsFormId, translation.Mapper[errorTranslationKey]),
                ]);
        }

        // Snapshot taken before the update, so the sync-back on/off transitions below compare old
        // values with submitted ones.
        var oldSettings = _globalAppSettings
            .GetSnapshot()
            .GetJiraSettings();

        IGlobalAppSettingsUpdater updater;

        if (_multitenancySettings.Enabled)
        {
            updater = await _globalAppSettings.GetUpdaterAsync().ConfigureAwait(false);
        }
        else
        {
            updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync().ConfigureAwait(false);
        }

        using (updater)
        {
            // Stores null ("use default") only when settings exist with null tags and the form is
            // empty. In every other case, including first-time setup with an empty form, the
            // result of splitting the form string is stored.
            var startingTags =
                oldSettings is { StartingTags: null } && form.StartingTags.IsNullOrEmpty()
                    // Don't save the default value as the value, null means default value.
                    ? null
                    // Save the starting tags
                    : PluginStartingTagsHelper.SplitStringOrNull(form.StartingTags);

            // The day count is kept only while resolved issues are shown. It is clamped to 1–365,
            // so 0 becomes 1, 500 becomes 365, and a missing value becomes 30. When showResolved
            // is false it is stored as null.
            updater.SetJiraSettings(new JiraSettings(
                startingTags,
                form.ShowResolved,
                form.ShowResolved
                    ? form.ResolvedWithinDays.HasValue ? Math.Clamp(form.ResolvedWithinDays.Value, 1, 365) : DefaultResolvedWithinDays
                    : null,
                form.Assigned,
                form.SyncToJira));

            // Set sync start date to null or today
            if (oldSettings?.SyncToJira == true && form.SyncToJira == false)
            {
                // Sync-back turned off: the start date is cleared. If the value is unchanged, the
                // date is left as it was.
                updater.SetJiraSyncStartDate(null);
            }
            else if (oldSettings?.SyncToJira != true && form.SyncToJira)
            {
                // Sync-back turned on from off or unset: syncing starts counting from today.
                updater.SetJiraSyncStartDate(Clock.Today());
            }

            await updater.CommitAsync().ConfigureAwait(false);
        }

        // Removing reports from the database.
        if (oldSettings?.SyncToJira == true && form.SyncToJira == false)
        {
            // Runs after the commit and outside the updater, and it cannot be cancelled. Reports
            // are dropped only on the on-to-off transition.
            await _syncReportDatabase.DeleteAllForTenantAsync(CancellationToken.None).ConfigureAwait(false);
        }

        // Rescheduled on every save, so changed settings take effect for the next sync.
        _syncScheduler.Schedule();

        // Fire-and-forget. The action is returned before the tag combinations are rebuilt.
        StartAndForget();

        return new ConnectionAction(
            "save settings",
            _multitenancySettings.Enabled ? ConnectionUrls.MyConnections : ConnectionUrls.ConnectionsConfiguration,
            ConnectionActionType.Get);
    }

    /// <summary>
    /// Returns true when the tags are acceptable. When it returns false, the out value holds a
    /// translation key for the error message.
    /// </summary>
    private bool ValidateStartingTags(string? startingTags, [NotNullWhen(false)] out string? errorTranslationKey)
    {
        errorTranslationKey = null;

        // Reads the current stored settings again, independently of the caller's snapshot.
        var settings = _globalAppSettings.GetSnapshot().GetJiraSettings();
        var tags = PluginStartingTagsHelper.SplitStringOrNull(startingTags);

        // The default value is same as the value, it is not considered a change
        if (settings is { StartingTags: null } && tags == null)
        {
            return true;
        }

        // Validation is delegated with the plugin id, and the validator's error is passed back as
        // the translation key.
        if (_startingTagsValidator.Validate(JiraPlugin.Id, tags, out var validationError))
        {
            return true;
        }

        errorTranslationKey = validationError;
        return false;
    }

    /// <summary>
    /// Starts a background job owned by the current user that rebuilds the stored tag combinations
    /// for the tenant. Its progress and error messages are given as translation keys.
    /// </summary>
    private void StartAndForget()
    {
        _longRunningTaskRunner.StartAndForget(
            _userAccessor.User.UserId,
            "Jira/getIssues",
            "jira.gettingIssues",
            "jira.errorGettingIssues",
            null,
            ct => _tagCombinationsUpdater.InitStoredTagCombinationForTenantAsync(ct)
        );
    }

    /// <summary>
    /// Links the current user to their Jira account. It returns false without storing anything when
    /// another server user already holds that Jira account.
    /// </summary>
    public async Task<bool> TryGetAndSaveUsersDataAsync(JiraCredentials credentials)
    {
        var user = await _dataProvider.GetUserDataAsync(credentials.AccessToken!, credentials.CloudId!).ConfigureAwait(false);

        if (await CheckIfJiraUserAlreadyExistsAsync(user, CancellationToken.None).ConfigureAwait(false))
        {
            return false;
        }

        // Uses the default updater scope, unlike the admin path, which picks its scope explicitly.
        var updater = await _globalAppSettings.GetUpdaterAsync().ConfigureAwait(false);
        using (updater)
        {
            updater.SetJiraUser(new JiraUserDocument(user.DisplayName, user.EmailAddress, user.JiraUserId, credentials.RefreshToken), _secretProtector);
            await updater.CommitAsync();

            return true;
        }
    }

    /// <summary>
    /// Wraps the OAuth start URI in a Get action so the client navigates to it.
    /// </summary>
    public ConnectionAction GetOAuthUriAction(bool isAdminSession)
    {
        return new ConnectionAction("OAuthUri", GetOAuthUri(isAdminSession), ConnectionActionType.Get);
    }

    /// <summary>
    /// Starts an authentication session and returns the URI it yields. It throws when there is no
    /// request context or when the client ID or secret is missing.
    /// </summary>
    public string GetOAuthUri(bool isAdminSession)
    {
        if (_httpContextAccessor.HttpContext == null)
        {
            throw new InvalidOperationException("HttpContext not set");
        }

        var settings = _globalAppSettings.GetSnapshot();
        var configuration = settings.GetJiraConfiguration(_secretProtector);
        if (configuration?.ClientId == null || configuration.ClientSecret == null)
        {
            throw new ArgumentException("Configuration for Jira not set");
        }

        // The with-expression copies the configuration. A missing redirect URI is filled from the
        // current request only for this session, and the stored configuration is left unchanged.
        return _authenticationSessionService.StartSession(
            new AuthenticationSession(
                configuration with { RedirectUri = configuration.RedirectUri ?? _httpContextAccessor.HttpContext.Request.GetAbsoluteUrl(_connectionUrls.RedirectUriEndpoint()) },
                isAdminSession,
                false
            )
        );
    }

    /// <summary>
    ///     Removes the plugin configuration and all data from DataBase.
    /// </summary>
    /// <returns><see cref="ConnectionAction"/></returns>
    public async Task<ConnectionAction> RemovePluginConfigurationAndAllDataAsync(CancellationToken cancellationToken)
    {
        // Deletes per-user Jira data first, then the plugin configuration with its tag
        // combinations and sync schedule, and last the tenant's sync reports.
        await RemovePluginUsersDataAsync(cancellationToken).ConfigureAwait(false);
        await RemoveConfigurationAsync().ConfigureAwait(false);
        await _syncReportDatabase.DeleteAllForTenantAsync(cancellationToken).ConfigureAwait(false);

        return new ConnectionAction(
            "remove all",
            null,
            ConnectionActionType.Delete);
    }

    /// <summary>
    ///     If the configuration has changed, delete the old one.
    /// </summary>
    /// <param name="configuration"><see cref="Configuration"/></param>
    /// <returns><see cref="ConnectionAction"/></returns>
    public async Task<ConnectionAction> EditConfigurationFormAsync(Configuration configuration, CancellationToken cancellationToken = default)
    {
        // Replaces the configuration after the change of client credentials has been confirmed.
        // Old user data and configuration are deleted before the new configuration is written.
        var settings = _globalAppSettings.GetSnapshot();
        var currentConfiguration = settings.GetJiraConfiguration(_secretProtector);

        // If we change the on-premise/server version, we need to delete the existed users data.
        if (configuration.IsCloud != currentConfiguration?.IsCloud)
        {
            // A change between cloud and server also deletes user data, because accounts from one
            // kind of Jira do not carry over.
            await RemovePluginUsersDataAsync(cancellationToken).ConfigureAwait(false);
        }

        // Removing the old configuration.
        await RemovePluginConfigurationAndAllDataAsync(cancellationToken).ConfigureAwait(false);

        // Saving the new one.
        await SaveConfigurationAsync(configuration, cancellationToken).ConfigureAwait(false);

        // Always redirects to admin authentication, since the stored admin was deleted with the
        // old configuration.
        return new ConnectionAction("from save",
            _connectionUrls.ApiAction("adminConnect"),
            ConnectionActionType.Redirect);
    }

    /// <summary>
    ///     Delete Jira settings from DataBase.
    /// </summary>
    /// <returns><see cref="ConnectionAction"/></returns>
    public async Task<ConnectionAction> DisconnectUserAsync()
    {
        // Remove user from Jira connected users.
        var updater = await _globalAppSettings.GetUpdaterAsync().ConfigureAwait(false);
        using (updater)
        {
            // Deletes the Jira entry in the default updater scope, which removes this user from
            // the connected Jira users.
            updater.DeleteJira();
            await updater.CommitAsync().ConfigureAwait(false);

            // With multitenancy the user's tag combinations and the tenant's sync reports are also
            // cleared. This happens after the commit, still inside the updater block.
            if (_multitenancySettings.Enabled)
            {
                await _tagCombinationsCache.DeleteFromCacheAndDatabaseAsync(_userAccessor.User.UserId).ConfigureAwait(false);
                await _syncReportDatabase.DeleteAllForTenantAsync(CancellationToken.None).ConfigureAwait(false);
            }
        }

        return new ConnectionAction("disconnected", null, ConnectionActionType.Delete);
    }

    /// <summary>
    /// Only single-tenant servers check for duplicates; with multitenancy this returns false at
    /// once.
    /// </summary>
    private async Task<bool> CheckIfJiraUserAlreadyExistsAsync(JiraUser newJiraUser, CancellationToken cancellationToken)
    {
        if (_multitenancySettings.Enabled)
        {
            return false;
        }

        var users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);

        // The current user is excluded, so they can relink the same Jira account. Each other
        // user's Jira document is read lazily from their user-only scope as Any walks the list,
        // stopping at the first match.
        var jiraUsersDocuments = users.Where(user => user.UserId != _userAccessor.User.UserId).Select(user =>
            _globalAppSettings.GetSnapshot(SettingsScopes.UserOnly(user.UserId)).GetJiraUser(_secretProtector));

        // A Jira account already linked to any other server user blocks a second link. The caller
        // then gets false and nothing is saved.
        return jiraUsersDocuments.Any(userData => userData?.AccountId == newJiraUser.JiraUserId);
    }

    /// <summary>
    /// Always writes to the global scope, whether or not multitenancy is on.
    /// </summary>
    private async Task SaveConfigurationAsync(Configuration configuration, CancellationToken cancellationToken = default)
    {
        var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);
        using (updater)
        {
            updater.SetJiraConfiguration(configuration, _secretProtector);
            await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// With multitenancy only the current user is cleared; otherwise every server user is.
    /// </summary>
    private async Task RemovePluginUsersDataAsync(CancellationToken cancellationToken)
    {
        ServerUser[] users;
        if (_multitenancySettings.Enabled)
        {
            users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserId(_userAccessor.User.UserId), cancellationToken);
        }
        else
        {
            users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
        }

        foreach (var user in users)
        {
            // Users without a Jira document are skipped, so no updater is opened for them.
            var jiraUser = _globalAppSettings.GetSnapshot(SettingsScopes.User(user.UserId)).GetJiraUser(_secretProtector);
            if (jiraUser == null)
            {
                continue;
            }

            // Each user's deletion is committed on its own updater. If a later user fails, earlier
            // deletions stay done.
            var updater = await _globalAppSettings.GetUpdaterAsync(SettingsScopes.User(user.UserId)).ConfigureAwait(false);
            using (updater)
            {
                updater.DeleteJira();
                await updater.CommitAsync().ConfigureAwait(false);
            }
        }
    }

    private async Task RemoveConfigurationAsync()
    {
        // The scope matches where the configuration is removed: the current user's scope with
        // multitenancy, otherwise the global scope.
        var updater = _multitenancySettings.Enabled
            ? await _globalAppSettings.GetUpdaterAsync(SettingsScopes.User(_userAccessor.User.UserId)).ConfigureAwait(false)
            : await _globalAppSettings.GetUpdaterForGlobalScopeAsync().ConfigureAwait(false);
        using (updater)
        {
            updater.DeleteJira();
            await updater.CommitAsync().ConfigureAwait(false);
            // Tag combinations are cleared for the current user with multitenancy, or with a null
            // user id otherwise. The sync scheduler is then stopped, after the commit.
            await _tagCombinationsCache.DeleteFromCacheAndDatabaseAsync(_multitenancySettings.Enabled ? _userAccessor.User.UserId : null).ConfigureAwait(false);
            await _syncScheduler.Stop().ConfigureAwait(false);
        }
    }
}
