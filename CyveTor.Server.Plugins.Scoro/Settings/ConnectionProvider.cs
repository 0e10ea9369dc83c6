/*
 * Builds Scoro's cards from an app-settings snapshot: the user's cards depend on whether that user
 * is signed in to Scoro, and the administrator's card depends on whether Scoro is configured.
 * Labels come from the context's translation, and the actions point at ScoroController's
 * endpoints.
 */
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Plugins.Connections;

namespace CyveTor.Server.Plugins.Scoro.Settings;

/// <summary>
/// Scoro's cards: the user's sign-in (or the offer to sign in once Scoro is configured) and the
/// administrator's configuration with settings, sync and reports.
/// </summary>
public class ConnectionProvider(ConnectionUrls connectionUrls, IPluginSecretProtector secretProtector) : IConnectionProvider, IConnectionConfigurationProvider
{
    /// <summary>
    /// Shown only while the user has a Scoro user; its action posts to disconnect, which clears
    /// that user.
    /// </summary>
    public Connection[] GetConnections(ConnectionContext context)
        => context.AppSettingsSnapshot.GetScoroUser() is { } user
            ? [new Connection(context.Translation["scoro.name"], user.Username, context.Translation["scoro.name"],
                [new ConnectionAction(context.Translation["scoro.disconnect"], connectionUrls.ApiAction("disconnect"), ConnectionActionType.Post)], ScoroPlugin.IconName)]
            : [];

    /// <summary>
    /// Offered only when Scoro is configured and the user is not signed in, so a user never sees
    /// both this offer and the card above.
    /// </summary>
    public ConnectionType[] GetConnectionTypes(ConnectionContext context)
        => context.AppSettingsSnapshot.GetScoroConfiguration(secretProtector) is not null && context.AppSettingsSnapshot.GetScoroUser() is null
            ? [new ConnectionType(context.Translation["scoro.name"], context.Translation["scoro.description"],
                new ConnectionAction(context.Translation["scoro.connect"], connectionUrls.MyConnectionsForm("connect"), ConnectionActionType.Sublightbox), ScoroPlugin.IconName)]
            : [];

    public OnboardingConnection? GetHelpConnection(ConnectionContext context) => null;

    /// <summary>
    /// When Scoro is unconfigured, the card offers only the configuration form. Once it is
    /// configured, the card adds sync now, the settings form and the report list.
    /// </summary>
    public Connection GetConnectionConfiguration(ConnectionContext context)
    {
        var translation = context.Translation;
        ConnectionAction[] actions = context.AppSettingsSnapshot.GetScoroConfiguration(secretProtector) is null
            ? [Form("scoro.configure", "configure")]
            :
            [
                new ConnectionAction(translation["scoro.syncNow"], connectionUrls.ApiAction("sync"), ConnectionActionType.Post),
                Form("scoro.editSettings", "settings"), Form("scoro.configure", "configure"),
                new ConnectionAction(translation["scoro.syncReport"], connectionUrls.SyncReports(), ConnectionActionType.Sublightbox)
            ];
        return new Connection(translation["scoro.name"], translation["scoro.description"], translation["scoro.name"], actions, ScoroPlugin.IconName);

        // Opens the named configuration form in a sublightbox, with its label translated.
        ConnectionAction Form(string key, string form) => new(translation[key], connectionUrls.ConnectionsConfigurationForm(form), ConnectionActionType.Sublightbox);
    }
}
