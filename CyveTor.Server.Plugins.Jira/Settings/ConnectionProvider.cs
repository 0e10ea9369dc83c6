/*
 * Builds the Jira entries for the connections screens: the current user's own connection, an offer
 * to connect, an onboarding help card and an administrator configuration card. Each public method
 * reads the settings snapshot from the context and asks whether a Jira user, a Jira admin user or
 * a configuration with a client secret is stored, passing the plugin secret protector to those
 * lookups. Multitenancy replaces the OAuth link with the adminConnect API action and hides the
 * configuration card. OpenIdConnect authentication changes which stored item counts as configured.
 * Action lists are yielded lazily and spread into arrays, so the yield order is the order the
 * actions appear in.
 */
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace CyveTor.Server.Plugins.Jira.Settings;

public class ConnectionProvider(
    ConnectionUrls connectionUrls,
    IPluginSecretProtector secretProtector,
    IMultitenancySettings multitenancySettings,
    IAuthorizationTokenAccessor authorizationTokenAccessor) : IConnectionProvider, IConnectionConfigurationProvider
{
    /// <summary>
    /// With no stored Jira user for the current context, there is no connection at all. Otherwise a
    /// single connection is returned, with the "connected" description and the actions from
    /// GetMyConnectionActions.
    /// </summary>
    public Connection[] GetConnections(ConnectionContext context)
    {
        if (context.AppSettingsSnapshot.GetJiraUser(secretProtector) is null)
            return [];

        // Missing Jira settings count as sync being off, which removes the sync and report
        // actions.
        var syncToJira = context.AppSettingsSnapshot.GetJiraSettings()?.SyncToJira ?? false;

        return
        [
            GetConnection(
                context,
                "jira.descriptionIfConnected",
                [
                    ..GetMyConnectionActions(
                        context.Translation,
                        syncToJira)
                ])
        ];
    }

    /// <summary>
    /// Offers a connect entry only when the admin side is ready and the current user is not yet
    /// connected. Otherwise it returns an empty array.
    /// </summary>
    public ConnectionType[] GetConnectionTypes(ConnectionContext context)
    {
        var snapshot = context.AppSettingsSnapshot;
        bool isAdminConnected;

        // Without multitenancy, the admin side is ready only when the stored admin user has a
        // refresh token. With multitenancy, a configuration with a client secret is enough.
        if (!multitenancySettings.Enabled)
        {
            var adminUser = snapshot.GetJiraAdminUser(secretProtector);
            isAdminConnected = adminUser?.RefreshToken is not null;
        }
        else
        {
            isAdminConnected = IsConfigurationSet(snapshot);
        }

        var isUserConnected = snapshot.GetJiraUser(secretProtector) is not null;

        // Worked case: the admin is connected and there is no Jira user, so one ConnectionType is
        // returned. If the user is already connected, the array is empty, because GetConnections
        // then shows the user's own entry instead.
        return isAdminConnected && !isUserConnected
            ? new[]
            {
                new ConnectionType(
                    context.Translation["jira.name"],
                    context.Translation["jira.description"],
                    new ConnectionAction(
                        context.Translation["jira.connect"],
                        multitenancySettings.Enabled
                            ? connectionUrls.ApiAction("adminConnect")
                            : connectionUrls.OAuthUri(),
                        ConnectionActionType.Lightbox),
                    JiraPlugin.IconName)
            }
            : [];
    }

    /// <summary>
    /// The checks run in priority order and the first match returns. OpenIdConnect with no
    /// configuration gives null. A connected user gets a disabled "connected" button. A configured
    /// setup or multitenancy gives a connect button. A user allowed to configure plugins gets a
    /// configure action. Anyone else gets a connect label with no link.
    /// </summary>
    public OnboardingConnection? GetHelpConnection(ConnectionContext context)
    {
        var snapshot = context.AppSettingsSnapshot;
        var isAzureAd = context.AppSettingsSnapshot.AuthenticationType() == "OpenIdConnect";
        if (isAzureAd && !IsConfigurationSet(snapshot))
            return null;

        // Here disableButton is true, and only here, so the card shows the connection as done
        // rather than offering an action.
        if (context.AppSettingsSnapshot.GetJiraUser(secretProtector) is not null)
            return CreateOnboardingConnection(
                true,
                new ConnectionAction(context.Translation["administration.plugins.connected"]));

        if (IsConfigurationConfigured(snapshot) || multitenancySettings.Enabled)
        {
            return CreateOnboardingConnection(
                false,
                new ConnectionAction(
                    context.Translation["jira.connect"],
                    multitenancySettings.Enabled
                        ? connectionUrls.ApiAction("adminConnect")
                        : connectionUrls.OAuthUri(),
                    ConnectionActionType.Lightbox));
        }

        // Reached only when nothing is configured. Under OpenIdConnect the button opens the
        // adminConnect lightbox. Otherwise it opens the configure form as a sublightbox.
        if (authorizationTokenAccessor.Token.IsAuthorized(Operation.ConfigurePlugins)
            || multitenancySettings.Enabled)
        {
            return CreateOnboardingConnection(
                false,
                isAzureAd
                    ? new ConnectionAction(
                        multitenancySettings.Enabled
                            ? context.Translation["jira.connect"]
                            : context.Translation["jira.configure"],
                        connectionUrls.ApiAction("adminConnect"),
                        ConnectionActionType.Lightbox)
                    : new ConnectionAction(
                        context.Translation["jira.configure"],
                        connectionUrls.ConnectionsConfigurationForm("configure"),
                        ConnectionActionType.Sublightbox));
        }

        // Users without permission get a connect label with no URL or action type. The
        // contact-administrator text goes in the fourth argument.
        return CreateOnboardingConnection(
            false,
            new ConnectionAction(
                context.Translation["jira.connect"],
                null,
                null,
                context.Translation["administration.plugins.contactAdministratorMessage"]));

        // A local function that captures context, so every branch shares the same id, name,
        // onboarding description and icon.
        OnboardingConnection CreateOnboardingConnection(bool disableButton, ConnectionAction action) => new(
            JiraPlugin.Id,
            context.Translation["jira.name"],
            context.Translation["jira.onboardingDescription"],
            disableButton,
            action,
            JiraPlugin.IconName);
    }

    /// <summary>
    /// Returns null under multitenancy, and under OpenIdConnect until a configuration with a client
    /// secret exists. Otherwise it returns the admin card with its actions from
    /// CreateConfigurationActions.
    /// </summary>
    public Connection? GetConnectionConfiguration(ConnectionContext context)
    {
        var snapshot = context.AppSettingsSnapshot;
        var isAzureAd = context.AppSettingsSnapshot.AuthenticationType() == "OpenIdConnect";
        var isConfigurationSet = IsConfigurationSet(snapshot);

        if (multitenancySettings.Enabled || (isAzureAd && !isConfigurationSet))
            return null;

        return GetConnection(
            context,
            "jira.description",
            [
                ..CreateConfigurationActions(
                    context,
                    isAzureAd)
            ]);
    }

    /// <summary>
    /// Single-tenant gets only the disconnect action. Multitenant gets sync now, edit settings,
    /// sync report and then disconnect, with the sync actions only when SyncToJira is on. Example:
    /// multitenant with sync off gives edit settings, then disconnect.
    /// </summary>
    private IEnumerable<ConnectionAction> GetMyConnectionActions(
        IReadOnlyDictionary<string, string> translation,
        bool syncToJira)
    {
        if (multitenancySettings.Enabled)
        {
            if (syncToJira)
                yield return new ConnectionAction(
                    translation.GetValueOrDefault("jira.syncNow"),
                    connectionUrls.ApiAction("sync"),
                    ConnectionActionType.Lightbox);

            yield return new ConnectionAction(
                translation.GetValueOrDefault("jira.editSettings"),
                connectionUrls.MyConnectionsForm("settings"),
                ConnectionActionType.Sublightbox);

            if (syncToJira)
                yield return new ConnectionAction(
                    translation.GetValueOrDefault("jira.syncReport"),
                    connectionUrls.SyncReports(),
                    ConnectionActionType.Sublightbox);
        }

        yield return new ConnectionAction(
            translation.GetValueOrDefault("jira.disconnect"),
            connectionUrls.ApiAction("disconnect"),
            ConnectionActionType.Lightbox);
    }

    /// <summary>
    /// Under OpenIdConnect, "configured" means a Jira admin user is stored. Otherwise it is the
    /// same as IsConfigurationSet. The two checks therefore differ only in OpenIdConnect mode.
    /// </summary>
    private bool IsConfigurationConfigured(IGlobalAppSettingsSnapshot snapshot)
    {
        var isAzureAd = snapshot.AuthenticationType() == "OpenIdConnect";
        return isAzureAd ? snapshot.GetJiraAdminUser(secretProtector) is not null : IsConfigurationSet(snapshot);
    }

    /// <summary>
    /// When configured, the order is: sync, settings, configuration, report, then remove. Sync and
    /// report appear only with SyncToJira. Edit configuration is skipped when isAzureAd is true.
    /// </summary>
    private IEnumerable<ConnectionAction> CreateConfigurationActions(
        ConnectionContext context,
        bool isAzureAd)
    {
        var isConfigurationConfigured = IsConfigurationConfigured(context.AppSettingsSnapshot);
        var syncToJira = context.AppSettingsSnapshot.GetJiraSettings()?.SyncToJira ?? false;

        // Example, without OpenIdConnect, configured and with sync off: edit settings, edit
        // configuration, then delete configuration.
        if (isConfigurationConfigured)
        {
            if (syncToJira)
                yield return new ConnectionAction(
                    context.Translation.GetValueOrDefault("jira.syncNow"),
                    connectionUrls.ApiAction("sync"),
                    ConnectionActionType.Lightbox);

            yield return new ConnectionAction(
                context.Translation.GetValueOrDefault("jira.editSettings"),
                connectionUrls.ConnectionsConfigurationForm("settings"),
                ConnectionActionType.Sublightbox);

            if (!isAzureAd)
                yield return new ConnectionAction(
                    context.Translation.GetValueOrDefault("jira.editConfiguration"),
                    connectionUrls.ConnectionsConfigurationForm("configure"),
                    ConnectionActionType.Sublightbox);

            if (syncToJira)
                yield return new ConnectionAction(
                    context.Translation.GetValueOrDefault("jira.syncReport"),
                    connectionUrls.SyncReports(),
                    ConnectionActionType.Sublightbox);

            // The removal warning goes in the fourth argument, the same slot that
            // GetHelpConnection uses for the contact-administrator message.
            yield return new ConnectionAction(
                context.Translation.GetValueOrDefault("jira.deleteConfiguration"),
                connectionUrls.ApiAction("remove"),
                ConnectionActionType.Lightbox,
                context.Translation.GetValueOrDefault("jira.removeWarning"));
        }
        else
        {
            // When not configured, isAzureAd selects the adminConnect lightbox. Otherwise it selects
            // the configure form.
            if (isAzureAd)
                yield return new ConnectionAction(
                    context.Translation.GetValueOrDefault("jira.configure"),
                    connectionUrls.ApiAction("adminConnect"),
                    ConnectionActionType.Lightbox);
            else
                yield return new ConnectionAction(
                    context.Translation.GetValueOrDefault("jira.configure"),
                    connectionUrls.ConnectionsConfigurationForm("configure"),
                    ConnectionActionType.Sublightbox);
        }
    }

    /// <summary>
    /// A configuration counts as set only when one is stored and its ClientSecret is not null. The
    /// client id and server URL are not checked.
    /// </summary>
    private bool IsConfigurationSet(IGlobalAppSettingsSnapshot snapshot)
    {
        var configuration = snapshot.GetJiraConfiguration(secretProtector);
        return configuration?.ClientSecret is not null;
    }

    /// <summary>
    /// The jira.name translation is used for both the first and the third argument. Only the
    /// description key changes between the connected and configuration cards.
    /// </summary>
    private Connection GetConnection(
        ConnectionContext context,
        string descriptionTranslationKey,
        ConnectionAction[] actions) => new(
        context.Translation["jira.name"],
        context.Translation[descriptionTranslationKey],
        context.Translation["jira.name"],
        actions,
        JiraPlugin.IconName);
}
