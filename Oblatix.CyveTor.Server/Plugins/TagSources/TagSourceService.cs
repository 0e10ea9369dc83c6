using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;

namespace Oblatix.CyveTor.Server.Plugins.TagSources;

/// <summary>
/// The tag combinations of the external tag sources for the current tenant, each with its
/// source's starting tags before its own tags.
/// </summary>
public class TagSourceService(TagSourceRegistry tagSourceRegistry)
{
    public async IAsyncEnumerable<StoredTagCombination> GetTagCombinationsAsync([EnumeratorCancellation] CancellationToken cancellationToken)
    {
        foreach (var source in tagSourceRegistry.GetAll())
        {
            var stored = await source.GetAsync(cancellationToken).ConfigureAwait(false);
            foreach (var tagCombination in stored?.TagCombinations ?? [])
                yield return tagCombination with { Tags = [.. stored!.StartingTags ?? [], .. tagCombination.Tags] };
        }
    }
}
