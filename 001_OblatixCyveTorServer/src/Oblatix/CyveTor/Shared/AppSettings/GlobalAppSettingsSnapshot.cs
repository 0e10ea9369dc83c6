namespace Oblatix.CyveTor.Shared.AppSettings;

public sealed class GlobalAppSettingsSnapshot(DynamicSettings settings) : IGlobalAppSettingsSnapshot
{
    public T? Get<T>(string key) => settings.Get<T>(key);

    public DynamicSettings GetDynamicSettings() => settings;
}
