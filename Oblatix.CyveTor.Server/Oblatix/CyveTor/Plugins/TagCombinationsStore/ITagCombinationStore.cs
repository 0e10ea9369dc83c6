using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;

namespace Oblatix.CyveTor.Plugins.TagCombinationsStore;

/// <summary>
/// A plug-in's tag combinations for the current tenant (the user with multitenancy, else everyone),
/// which the add-tag dialog offers.
/// </summary>
public interface ITagCombinationStore
{
    Task<StoredTagCombinations?> GetAsync(CancellationToken cancellationToken = default);

    Task<string?> GetETagAsync(CancellationToken cancellationToken = default);

    Task SaveAsync(StoredTagCombinations tagCombinations, CancellationToken cancellationToken = default);
}
