/*
 * Extension methods that read and write the Asana plugin's settings group through an app-settings
 * snapshot or updater. Each read returns null when the group is absent. Among the writers, only
 * SetAsanaConfiguration creates the group, building it with the secret protector when missing.
 * SetAsanaUser, SetAsanaAdminUser and SetAsanaSettings dereference the existing group with `!`, so
 * the configuration has to exist in that scope first. The configuration and the admin user pass
 * through IPluginSecretProtector on both read and write. DeleteAsana drops the whole group at
 * once.
 */
using CyveTor.Server.Plugins.Asana.DataAccess;
using CyveTor.Server.Plugins.Asana.DataAccess.Models;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Server.Plugins.Asana.Settings;

public static class SettingsExtensions
{
    /// <summary>
    /// Returns the stored group, or builds a new one with the protector, hands it to
    /// SetPluginsAsana and returns that call's result.
    /// </summary>
    private static SettingsGroup GetOrSetDefaultSettingsGroup(IGlobalAppSettingsSnapshot snapshot, IPluginSecretProtector secretProtector)
    {
        return snapshot.Plugins.Asana ?? snapshot.SetPluginsAsana(new(secretProtector));
    }

    public static Configuration? GetAsanaConfiguration(this IGlobalAppSettingsSnapshot snapshot, IPluginSecretProtector secretProtector)
    {
        return snapshot.Plugins.Asana?.GetConfiguration(secretProtector);
    }

    public static AsanaUser? GetAsanaUser(this IGlobalAppSettingsSnapshot snapshot) =>
        snapshot.Plugins.Asana?.AsanaUser;

    public static AdminUser? GetAsanaAdminUser(this IGlobalAppSettingsSnapshot snapshot, IPluginSecretProtector secretProtector)
    {
        return snapshot.Plugins.Asana?.GetAuthenticatedAdminUser(secretProtector);
    }

    public static AsanaSettings? GetAsanaSettings(this IGlobalAppSettingsSnapshot snapshot)
    {
        return snapshot.Plugins.Asana?.Settings;
    }

    /// <summary>
    /// Where Asana answers ("asana.baseUrl"), e.g. a stand-in on this machine.
    /// </summary>
    public static string GetAsanaBaseUrl(this IGlobalAppSettingsSnapshot snapshot) =>
        snapshot.Get<string>("asana.baseUrl") ?? "https://app.asana.com";

    public static void SetAsanaConfiguration(this IGlobalAppSettingsUpdater updater, Configuration configuration, IPluginSecretProtector secretProtector)
    {
        GetOrSetDefaultSettingsGroup(updater.Current, secretProtector).SetConfiguration(configuration, secretProtector);
    }

    public static void SetAsanaUser(this IGlobalAppSettingsUpdater updater, AsanaUser asanaUser) =>
        updater.Current.Plugins.Asana!.AsanaUser = asanaUser;

    public static void SetAsanaAdminUser(this IGlobalAppSettingsUpdater updater, AdminUser adminUser, IPluginSecretProtector secretProtector)
    {
        var config = updater.Current.Plugins.Asana!;
        config.SetAuthenticatedAdminUser(adminUser, secretProtector);

        // Passes the modified group back through SetPluginsAsana, whereas SetAsanaUser and
        // SetAsanaSettings only assign a property on the group held by updater.Current.
        updater.SetPluginsAsana(config);
    }

    public static void SetAsanaSettings(this IGlobalAppSettingsUpdater updater, AsanaSettings settings) =>
        updater.Current.Plugins.Asana!.Settings = settings;

    /// <summary>
    /// Setting the group to null removes configuration, admin user, linked user and settings
    /// together in the updater's scope.
    /// </summary>
    public static void DeleteAsana(this IGlobalAppSettingsUpdater updater) =>
        updater.SetPluginsAsana(null);
}
