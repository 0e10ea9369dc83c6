using System.Collections.Concurrent;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;

namespace Oblatix.CyveTor.Server;

/// <summary>
/// A plug-in's stored tag combinations by tenant (a user id; null without multitenancy), read from
/// its store once and kept until invalidated.
/// </summary>
public class TagCombinationsCache(TagCombinationStore store)
{
    private readonly ConcurrentDictionary<int, StoredTagCombinations?> _cache = new();

    public async Task<StoredTagCombinations?> GetAsync(CancellationToken cancellationToken)
    {
        var key = store.TenantUserId ?? 0;
        if (_cache.TryGetValue(key, out var tagCombinations)) return tagCombinations;
        tagCombinations = await store.GetAsync(cancellationToken).ConfigureAwait(false);
        return _cache.GetOrAdd(key, tagCombinations);
    }

    public void InvalidateCache(int? tenantUserId) => _cache.TryRemove(tenantUserId ?? 0, out _);

    public async Task DeleteFromCacheAndDatabaseAsync(int? tenantUserId, CancellationToken cancellationToken = default)
    {
        await store.DeleteAsync(tenantUserId, cancellationToken).ConfigureAwait(false);
        InvalidateCache(tenantUserId);
    }
}
