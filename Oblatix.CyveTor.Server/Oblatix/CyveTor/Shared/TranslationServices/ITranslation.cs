namespace Oblatix.CyveTor.Shared.TranslationServices;

/// <summary>
/// The texts of one language by key.
/// </summary>
public interface ITranslation
{
    IReadOnlyDictionary<string, string> Mapper { get; }

    /// <summary>
    /// The text of the key, or the key itself without one.
    /// </summary>
    string Translate(string key) => Mapper.GetValueOrDefault(key) ?? key;
}
