/*
 * Edits a private copy of the top settings layer against the merged layers below it, and reads see
 * both merged. A value that equals the inherited one is dropped from the layer unless asked
 * otherwise. CommitAsync first writes the kept plug-in groups, then hands the layer to the commit
 * callback. Dispose releases the lock the creator took.
 */
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// Edits the top layer over the merged layers below it and hands the layer to
/// <paramref name="commit"/>.
/// </summary>
public sealed class GlobalAppSettingsUpdater(
    DynamicSettings below,
    DynamicSettings layer,
    Func<DynamicSettings, CancellationToken, Task> commit,
    IDisposable lockHandle) : IGlobalAppSettingsUpdater
{
    private PluginsSettings? _plugins;

    public IGlobalAppSettingsSnapshot Current => new GlobalAppSettingsSnapshot(below.Merge(layer), Plugins);

    /// <summary>
    /// Shared by every <see cref="Current"/>, so plug-in groups changed there are committed.
    /// </summary>
    public PluginsSettings Plugins => _plugins ??= new PluginsSettings(this);

    public T? Get<T>(string key) => Current.Get<T>(key);

    public DynamicSettings GetDynamicSettings() => Current.GetDynamicSettings();

    public void Update(string key, object? value, UpdateOptions options = UpdateOptions.None)
    {
        // JSON forms are compared: with "yyyy-MM-dd" inherited for "display.dateFormat", setting
        // "yyyy-MM-dd" removes the key from the layer so it keeps inheriting.
        var inheritedEqual = below.Contains(key)
                             && JToken.DeepEquals(below.Get<JToken>(key), value is null ? JValue.CreateNull() : JToken.FromObject(value));
        layer = (value is null && options.HasFlag(UpdateOptions.RemoveIfNull))
                || (inheritedEqual && !options.HasFlag(UpdateOptions.UpdateIfEqualToDefault))
            ? layer.Remove(key)
            : layer.Update(key, value);
    }

    public void Delete(string key) => layer = layer.Remove(key);

    public IEnumerable<string> GetAllRootKeys() => layer.GetRootKeys();

    public Task CommitAsync(CancellationToken cancellationToken = default)
    {
        // Plug-in groups must reach the layer before it is handed over, or their changes are lost.
        _plugins?.WriteTo(this);
        return commit(layer, cancellationToken);
    }

    /// <summary>
    /// Until this runs, other callers of GetUpdaterAsync wait on the lock.
    /// </summary>
    public void Dispose() => lockHandle.Dispose();
}
