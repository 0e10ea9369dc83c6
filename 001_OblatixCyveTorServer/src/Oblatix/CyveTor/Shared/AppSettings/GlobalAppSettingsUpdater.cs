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
    public IGlobalAppSettingsSnapshot Current => new GlobalAppSettingsSnapshot(below.Merge(layer));

    public T? Get<T>(string key) => Current.Get<T>(key);

    public DynamicSettings GetDynamicSettings() => Current.GetDynamicSettings();

    public void Update(string key, object? value, UpdateOptions options = UpdateOptions.None)
    {
        var inheritedEqual = below.Contains(key)
                             && JToken.DeepEquals(below.Get<JToken>(key), value is null ? JValue.CreateNull() : JToken.FromObject(value));
        layer = (value is null && options.HasFlag(UpdateOptions.RemoveIfNull))
                || (inheritedEqual && !options.HasFlag(UpdateOptions.UpdateIfEqualToDefault))
            ? layer.Remove(key)
            : layer.Update(key, value);
    }

    public void Delete(string key) => layer = layer.Remove(key);

    public IEnumerable<string> GetAllRootKeys() => layer.GetRootKeys();

    public Task CommitAsync(CancellationToken cancellationToken = default) => commit(layer, cancellationToken);

    public void Dispose() => lockHandle.Dispose();
}
