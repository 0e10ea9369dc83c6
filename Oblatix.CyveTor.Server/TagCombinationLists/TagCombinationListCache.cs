using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;

namespace Oblatix.CyveTor.Server.TagCombinationLists;

/// <summary>
/// The stored tag combination list, read once until the list is saved again.
/// </summary>
public class TagCombinationListCache
{
    private Task<StoredTagCombinations?>? _list;

    public Task<StoredTagCombinations?> GetAsync(Func<Task<StoredTagCombinations?>> load)
        => _list is { IsFaulted: false, IsCanceled: false } list ? list : _list = load();

    public void Clear() => _list = null;
}
