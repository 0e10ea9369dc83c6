namespace Oblatix.CyveTor.Shared.TranslationServices;

/// <summary>
/// The texts of one language by key.
/// </summary>
public interface ITranslation
{
    IReadOnlyDictionary<string, string> Mapper { get; }
}
