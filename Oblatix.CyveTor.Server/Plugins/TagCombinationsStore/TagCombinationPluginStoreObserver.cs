using Oblatix.CyveTor.Server.Plugins.TagSources;

namespace Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;

/// <summary>
/// Hears of the plug-ins' saved tag combinations and drops the tenant's copy from the plug-in's
/// cache once the save is done, so the next read sees the new combinations.
/// </summary>
public class TagCombinationPluginStoreObserver(TagSourceRegistry tagSourceRegistry)
{
    public void OnSaved(string pluginId, int? tenantUserId) => tagSourceRegistry.Get(pluginId)?.InvalidateCache(tenantUserId);
}
