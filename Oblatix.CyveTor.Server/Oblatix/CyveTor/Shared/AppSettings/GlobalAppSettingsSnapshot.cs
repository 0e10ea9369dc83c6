/*
 * A read-only view over one DynamicSettings. The plugin settings are built from this snapshot on
 * first access and then reused.
 */
namespace Oblatix.CyveTor.Shared.AppSettings;

public sealed class GlobalAppSettingsSnapshot(DynamicSettings settings, PluginsSettings? plugins = null) : IGlobalAppSettingsSnapshot
{
    public T? Get<T>(string key) => settings.Get<T>(key);

    public DynamicSettings GetDynamicSettings() => settings;

    public PluginsSettings Plugins => plugins ??= new PluginsSettings(this);
}
