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

    /// <summary>A new group, before its secrets are set through <paramref name="ie"/>.</summary>
    public SettingsGroup(IE ie)
    {
    }

    public string? Configuration { get; set; }

    public string? AuthenticatedAdminUser { get; set; }

    public AsanaUser? AsanaUser { get; set; }

    public AsanaSettings? Settings { get; set; }

    public Configuration? GetConfiguration(IE ie) => Decrypt<Configuration>(Configuration, ie);

    public void SetConfiguration(Configuration configuration, IE ie) => Configuration = ie.Encrypt(JsonConvert.SerializeObject(configuration));

    public AdminUser? GetAuthenticatedAdminUser(IE ie) => Decrypt<AdminUser>(AuthenticatedAdminUser, ie);

    public void SetAuthenticatedAdminUser(AdminUser adminUser, IE ie) => AuthenticatedAdminUser = ie.Encrypt(JsonConvert.SerializeObject(adminUser));

    private static T? Decrypt<T>(string? value, IE ie) => value is null ? default : JsonConvert.DeserializeObject<T>(ie.Decrypt(value));
}
