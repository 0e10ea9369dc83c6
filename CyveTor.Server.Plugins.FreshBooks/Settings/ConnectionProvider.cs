/*
 * Builds the FreshBooks card of the plug-in configurations from the settings snapshot, choosing
 * its actions and description by how far setup has gone.
 */
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Plugins.Connections;

namespace CyveTor.Server.Plugins.FreshBooks.Settings;

/// <summary>
/// The FreshBooks card of the administrator's plug-in configurations: configure; once configured,
/// connect; once connected, settings, sync now and the sync reports.
/// </summary>
public class ConnectionProvider(ConnectionUrls connectionUrls, IPluginSecretProtector secretProtector) : IConnectionConfigurationProvider
{
    public const string IconName = "freshbooks";

    public Connection GetConnectionConfiguration(ConnectionContext context)
    {
        var translation = context.Translation;
        var adminUser = context.AppSettingsSnapshot.GetFreshBooksAdminUser(secretProtector);
        // Shared by every branch below, so the OAuth app can be reconfigured at any stage.
        var configure = new ConnectionAction(translation["freshBooks.configure"], connectionUrls.ConnectionsConfigurationForm("configure"), ConnectionActionType.Sublightbox);
        // Checked in this order. A stored administrator gives settings, sync now, reports and
        // configure. Otherwise, a stored configuration adds connect after configure. Otherwise,
        // only configure is offered.
        ConnectionAction[] actions = adminUser != null
            ?
            [
                new(translation["freshBooks.settings"], connectionUrls.ConnectionsConfigurationForm("settings"), ConnectionActionType.Sublightbox),
                new(translation["freshBooks.syncNow"], connectionUrls.ApiAction("sync"), ConnectionActionType.Post),
                new(translation["freshBooks.syncReports"], connectionUrls.SyncReports(), ConnectionActionType.Sublightbox),
                configure
            ]
            : context.AppSettingsSnapshot.GetFreshBooksConfiguration(secretProtector) != null
                ? [configure, new(translation["freshBooks.connect"], connectionUrls.OAuthUri(), ConnectionActionType.ApiRedirect)]
                : [configure];
        // Once connected, the "{email}" placeholder in the translation is replaced by the
        // administrator's email.
        var description = adminUser != null ? translation["freshBooks.connectedAs"].Replace("{email}", adminUser.Email) : translation["freshBooks.description"];
        return new Connection(translation["freshBooks.name"], description, translation["freshBooks.name"], actions, IconName);
    }
}
