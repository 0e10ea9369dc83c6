using System.Collections.Concurrent;

namespace Oblatix.CyveTor.Server.Plugins.TagSources;

/// <summary>
/// The loaded plug-ins' tag combinations, as external tag sources, by plug-in id.
/// </summary>
public class TagSourceRegistry
{
    private readonly ConcurrentDictionary<string, TagCombinationsCache> _sources = new(StringComparer.OrdinalIgnoreCase);

    public void Add(string pluginId, TagCombinationsCache source) => _sources[pluginId] = source;

    public TagCombinationsCache? Get(string pluginId) => _sources.GetValueOrDefault(pluginId);

    public IEnumerable<TagCombinationsCache> GetAll() => _sources.Values;
}
