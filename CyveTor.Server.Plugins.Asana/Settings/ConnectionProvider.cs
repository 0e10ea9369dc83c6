/*
 * Builds the Asana cards from the settings snapshot in each ConnectionContext: the user's own
 * connection, the option to connect, the onboarding card and the administrator's configuration
 * card. Whether multitenancy is enabled changes each card. With it, the user connects the tenant's
 * account as its administrator through the adminConnect action, and the administrator card is
 * hidden. Without it, users connect through the OAuth URI once the app is configured. Every text
 * comes from the context's translation under an "asana." key.
 */
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace CyveTor.Server.Plugins.Asana.Settings;

/// <summary>
/// Asana's cards: the user's connection, the connect option once the administrator connected (with
/// multitenancy once the app is configured), the onboarding card and the administrator's card.
/// </summary>
public class ConnectionProvider(
    ConnectionUrls connectionUrls,
    IPluginSecretProtector secretProtector,
    IMultitenancySettings multitenancySettings,
    IAuthorizationTokenAccessor authorizationTokenAccessor) : IConnectionProvider, IConnectionConfigurationProvider
{
    public Connection[] GetConnections(ConnectionContext context)
    {
        // A user without a connected Asana user gets no connection card.
        if (context.AppSettingsSnapshot.GetAsanaUser() is null)
            return [];

        // Editing settings from the user's own connections is offered only with multitenancy.
        // Without it, settings are edited from the administrator's card.
        ConnectionAction[] actions = multitenancySettings.Enabled
            ? [new(context.Translation["asana.editSettings"], connectionUrls.MyConnectionsForm("settings"), ConnectionActionType.Sublightbox), Disconnect()]
            : [Disconnect()];
        return [GetConnection(context, "asana.descriptionIfConnected", actions)];

        // A local function, so both action arrays above build the same disconnect action.
        ConnectionAction Disconnect() => new(context.Translation["asana.disconnect"], connectionUrls.ApiAction("disconnect"), ConnectionActionType.Lightbox);
    }

    public ConnectionType[] GetConnectionTypes(ConnectionContext context)
    {
        var snapshot = context.AppSettingsSnapshot;
        // The administrator counts as connected in two different ways. With multitenancy, a
        // configured client secret is enough; otherwise a stored administrator refresh token is
        // required.
        var isAdminConnected = multitenancySettings.Enabled
            ? snapshot.GetAsanaConfiguration(secretProtector)?.ClientSecret is not null
            : snapshot.GetAsanaAdminUser(secretProtector)?.RefreshToken is not null;

        // Offered only while the user has not connected yet. A connected user gets the card from
        // GetConnections instead.
        return isAdminConnected && snapshot.GetAsanaUser() is null
            ? [new(context.Translation["asana.name"], context.Translation["asana.description"], Connect(context), AsanaPlugin.IconName)]
            : [];
    }

    /// <summary>
    /// Connected: a disabled button; configured: connect; else configure for those who may, or a
    /// note to ask the administrator.
    /// </summary>
    public OnboardingConnection? GetHelpConnection(ConnectionContext context)
    {
        var snapshot = context.AppSettingsSnapshot;
        // Checked in this order. A connected user gets a disabled "connected" button. A configured
        // app, or multitenancy, gives the connect action. Someone allowed to configure plug-ins
        // gets the configure form. Anyone else gets a connect button with no URL and the message
        // to contact the administrator.
        var (disabled, action) = snapshot.GetAsanaUser() is not null
            ? (true, new ConnectionAction(context.Translation["administration.plugins.connected"]))
            : snapshot.GetAsanaConfiguration(secretProtector)?.ClientSecret is not null || multitenancySettings.Enabled
                ? (false, Connect(context))
                : authorizationTokenAccessor.Token.IsAuthorized(Operation.ConfigurePlugins)
                    ? (false, new ConnectionAction(context.Translation["asana.configure"], connectionUrls.ConnectionsConfigurationForm("configure"), ConnectionActionType.Sublightbox))
                    : (false, new ConnectionAction(context.Translation["asana.connect"], null, null, context.Translation["administration.plugins.contactAdministratorMessage"]));
        return new(AsanaPlugin.Id, context.Translation["asana.name"], context.Translation["asana.onboardingDescription"], disabled, action, AsanaPlugin.IconName);
    }

    /// <summary>
    /// Hidden with multitenancy. Once configured: settings, configuration and remove (with a
    /// warning); before that: configure.
    /// </summary>
    public Connection? GetConnectionConfiguration(ConnectionContext context)
    {
        if (multitenancySettings.Enabled)
            return null;

        var translation = context.Translation;
        // A client secret being set is what marks the app as configured, here and in the
        // onboarding card.
        ConnectionAction[] actions = context.AppSettingsSnapshot.GetAsanaConfiguration(secretProtector)?.ClientSecret is not null
            ?
            [
                new(translation["asana.editSettings"], connectionUrls.ConnectionsConfigurationForm("settings"), ConnectionActionType.Sublightbox),
                new(translation["asana.editConfiguration"], connectionUrls.ConnectionsConfigurationForm("configure"), ConnectionActionType.Sublightbox),
                new(translation["asana.deleteConfiguration"], connectionUrls.ApiAction("remove"), ConnectionActionType.Lightbox, translation["asana.removeWarning"])
            ]
            : [new(translation["asana.configure"], connectionUrls.ConnectionsConfigurationForm("configure"), ConnectionActionType.Sublightbox)];
        // The card's title and name are both the "asana.name" text; only the description key
        // differs from GetConnections.
        return GetConnection(context, "asana.description", actions);
    }

    /// <summary>With multitenancy the user connects the tenant's account as its administrator.</summary>
    private ConnectionAction Connect(ConnectionContext context)
        => new(context.Translation["asana.connect"], multitenancySettings.Enabled ? connectionUrls.ApiAction("adminConnect") : connectionUrls.OAuthUri(),
            ConnectionActionType.Lightbox);

    private static Connection GetConnection(ConnectionContext context, string descriptionKey, ConnectionAction[] actions)
        => new(context.Translation["asana.name"], context.Translation[descriptionKey], context.Translation["asana.name"], actions, AsanaPlugin.IconName);
}
