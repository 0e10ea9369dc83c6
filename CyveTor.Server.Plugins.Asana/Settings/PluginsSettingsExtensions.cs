using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Server.Plugins.Asana.Settings;

/// <summary>
/// The Asana group of the plug-ins' settings section ("plugins.asana").
/// </summary>
public static class PluginsSettingsExtensions
{
    private const string GroupName = "asana";

    extension(PluginsSettings plugins)
    {
        public SettingsGroup? Asana => plugins.Get<SettingsGroup>(GroupName);
    }

    /// <summary>Sets the group (null removes it); an updater stores it on commit.</summary>
    public static SettingsGroup? SetPluginsAsana(this IGlobalAppSettingsSnapshot snapshot, SettingsGroup? group)
        => snapshot.Plugins.Set(GroupName, group);
}
