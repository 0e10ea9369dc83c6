using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// The "plugins" section: one settings group per plug-in under "plugins.{name}", read and set by
/// the plug-ins' own extensions (snapshot.Plugins.Jira, SetPluginsJira). A group once read or set
/// is kept, so changes made to it through an updater are stored by the updater's commit.
/// </summary>
public sealed class PluginsSettings(IGlobalAppSettingsSnapshot settings)
{
    private readonly Dictionary<string, object?> _groups = [];

    public T? Get<T>(string name) where T : class
    {
        if (!_groups.TryGetValue(name, out var group))
            _groups[name] = group = settings.Get<T>("plugins." + name);
        return (T?)group;
    }

    public T? Set<T>(string name, T? group) where T : class
    {
        _groups[name] = group;
        return group;
    }

    /// <summary>
    /// Writes the groups kept here into the updater's layer, one value at a time, so values equal
    /// to those of the layers below stay inherited; a group set to null is removed.
    /// </summary>
    internal void WriteTo(IGlobalAppSettingsUpdater updater)
    {
        foreach (var (name, group) in _groups)
        {
            if (group is null || JToken.FromObject(group) is not JObject values)
                updater.Update("plugins." + name, group, UpdateOptions.RemoveIfNull);
            else
                foreach (var value in values.Properties())
                    updater.Update($"plugins.{name}.{value.Name}", value.Value);
        }
    }
}
