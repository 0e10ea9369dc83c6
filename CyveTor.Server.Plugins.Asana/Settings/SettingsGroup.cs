/*
 * Holds the Asana settings group. The app configuration and the authenticated administrator are
 * stored as Newtonsoft JSON encrypted by the plug-in secret protector, while the Asana user and
 * its settings are kept as plain objects.
 */
using CyveTor.Server.Plugins.Asana.DataAccess.Models;
using Newtonsoft.Json;
using Oblatix.CyveTor.Server;

namespace CyveTor.Server.Plugins.Asana.Settings;

/// <summary>
/// The "plugins.asana" settings group. The configuration and the administrator's refresh token are
/// kept encrypted.
/// </summary>
public class SettingsGroup
{
    public SettingsGroup()
    {
    }

    /// <summary>A new group, before its secrets are set through <paramref name="secretProtector"/>.</summary>
    public SettingsGroup(IPluginSecretProtector secretProtector)
    {
    }

    /// <summary>
    /// Encrypted JSON of a Configuration. Read and write it through GetConfiguration and
    /// SetConfiguration.
    /// </summary>
    public string? Configuration { get; set; }

    public string? AuthenticatedAdminUser { get; set; }

    public AsanaUser? AsanaUser { get; set; }

    public AsanaSettings? Settings { get; set; }

    public Configuration? GetConfiguration(IPluginSecretProtector secretProtector) => Decrypt<Configuration>(Configuration, secretProtector);

    public void SetConfiguration(Configuration configuration, IPluginSecretProtector secretProtector) => Configuration = secretProtector.Encrypt(JsonConvert.SerializeObject(configuration));

    public AdminUser? GetAuthenticatedAdminUser(IPluginSecretProtector secretProtector) => Decrypt<AdminUser>(AuthenticatedAdminUser, secretProtector);

    public void SetAuthenticatedAdminUser(AdminUser adminUser, IPluginSecretProtector secretProtector) => AuthenticatedAdminUser = secretProtector.Encrypt(JsonConvert.SerializeObject(adminUser));

    /// <summary>
    /// An unset value gives default, which is null for these classes, without calling the
    /// protector. A set value is decrypted first and then deserialized.
    /// </summary>
    private static T? Decrypt<T>(string? value, IPluginSecretProtector secretProtector) => value is null ? default : JsonConvert.DeserializeObject<T>(secretProtector.Decrypt(value));
}
