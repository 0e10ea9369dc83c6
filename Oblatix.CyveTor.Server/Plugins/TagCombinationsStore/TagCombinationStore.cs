using Oblatix.CyveTor.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;

/// <summary>
/// A plug-in's tag combinations, kept as the tag combination list named by the plug-in's id; the
/// observer hears of each save.
/// </summary>
public class TagCombinationStore(string pluginId, TagCombinationListDatabase database, IMultitenancySettings multitenancySettings,
    ITenantAccessor tenantAccessor, TagCombinationPluginStoreObserver observer) : ITagCombinationStore
{
    /// <summary>
    /// The user with multitenancy, else null: one list for everyone.
    /// </summary>
    public int? TenantUserId => multitenancySettings.Enabled ? tenantAccessor.Tenant.UserId : null;

    public Task<StoredTagCombinations?> GetAsync(CancellationToken cancellationToken = default)
        => database.GetAsync(TenantUserId, pluginId, cancellationToken);

    public async Task<string?> GetETagAsync(CancellationToken cancellationToken = default)
        => (await GetAsync(cancellationToken).ConfigureAwait(false))?.ETag;

    public async Task SaveAsync(StoredTagCombinations tagCombinations, CancellationToken cancellationToken = default)
    {
        var tenantUserId = TenantUserId;
        await database.SaveAsync(tenantUserId, pluginId, tagCombinations, cancellationToken).ConfigureAwait(false);
        observer.OnSaved(pluginId, tenantUserId);
    }

    public Task DeleteAsync(int? tenantUserId, CancellationToken cancellationToken)
        => database.DeleteAsync(tenantUserId, pluginId, cancellationToken);
}
