/*
 * Lists the languages in the translation folder, one per JSON file, sorted by short name.
 */
using System.Globalization;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General.Models;
using Oblatix.CyveTor.Server.TranslationServices;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General;

/// <summary>
/// The languages there are translations for.
/// </summary>
public class LanguagesEnumerator
{
    /// <summary>
    /// For example, de.json gives (de, Deutsch); a file name that is not a culture name makes
    /// GetCultureInfo throw, and then the whole list fails.
    /// </summary>
    public LanguageModel[] GetAllLanguages()
        => Directory.GetFiles(TranslationCache.GetFolder(), "*.json")
            .Select(Path.GetFileNameWithoutExtension)
            .Select(name => new LanguageModel(name!, CultureInfo.GetCultureInfo(name!).NativeName))
            .OrderBy(language => language.ShortName)
            .ToArray();
}
