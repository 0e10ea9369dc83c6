/*
 * Keeps one lazily built client settings cache entry behind a lock. Get asks the updater to
 * rebuild the entry when it is missing or dirty, and a settings scope update only marks it dirty.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.ClientSettings;

public class ClientSettingsCache : IClientSettingsCache
{
    private readonly GlobalAppSettings _appSettings;

    private readonly object _syncRoot = new();
    private ClientSettingsCacheEntry _cache;

    public ClientSettingsCache(GlobalAppSettings appSettings)
    {
        _appSettings = appSettings;

        appSettings.ScopeUpdatedObservable.SafeSubscribe(OnScopeUpdated);
    }

    public ClientSettingsCacheContent Get(int userId)
    {
        lock (_syncRoot)
        {
            _cache = ClientSettingsCacheUpdater.UpdateCache(_cache, _appSettings);

            // A user listed in no enabled profile falls back to the everyone-else content, which
            // the updater always fills.
            return _cache.UserSpecific?.GetValueOrDefault(userId) 
                ?? _cache.EveryoneElse;
        }
    }

    private void OnScopeUpdated(SettingsScope settingsScope) 
    {
        lock (_syncRoot)
        {
            if (_cache != null)
            {
                _cache.IsDirty = true;
            }
        }
    }
}
