using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.TranslationServices;

/// <summary>
/// The texts of one language by key; the indexer throws on a missing key, GetValueOrDefault gives
/// null.
/// </summary>
public class Translation(IReadOnlyDictionary<string, string> mapper) : ITranslation
{
    public IReadOnlyDictionary<string, string> Mapper { get; } = mapper;
}
