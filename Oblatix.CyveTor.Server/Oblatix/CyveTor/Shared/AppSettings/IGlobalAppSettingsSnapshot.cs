namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// An immutable view of the merged settings layers.
/// </summary>
public interface IGlobalAppSettingsSnapshot
{
    T? Get<T>(string key);

    DynamicSettings GetDynamicSettings();

    /// <summary>
    /// The plug-ins' settings groups ("plugins.{name}").
    /// </summary>
    PluginsSettings Plugins { get; }
}
