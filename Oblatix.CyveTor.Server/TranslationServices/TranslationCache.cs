using System.Collections.Concurrent;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.TranslationServices;

/// <summary>
/// The texts of the display language, read once from Translations/&lt;language&gt;.json beside the
/// executable; it works before any database exists.
/// </summary>
public class TranslationCache(GlobalAppSettings appSettings)
{
    public const string DefaultLanguage = "en";

    private readonly ConcurrentDictionary<(string, bool), Translation> _translations = new();

    /// <param name="fallbackToDefault">Whether keys the language lacks are taken from English.</param>
    public Task<Translation> GetTranslationAsync(bool fallbackToDefault = true, CancellationToken cancellationToken = default)
    {
        var language = appSettings.GetSnapshot().GetDisplayLanguage();
        return Task.FromResult(_translations.GetOrAdd((language, fallbackToDefault), key =>
        {
            var texts = Read(key.Item1) ?? Read(DefaultLanguage)!;
            if (key.Item2)
                foreach (var (textKey, text) in Read(DefaultLanguage)!)
                    texts.TryAdd(textKey, text);
            return new Translation(texts);
        }));
    }

    public static string GetFolder() => Paths.GetAbsolutePath("Translations");

    private static Dictionary<string, string>? Read(string language)
    {
        var path = Path.Combine(GetFolder(), language + ".json");
        return File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : null;
    }
}
