/*
 * Builds the setup summary card for the display language. It shows the long name of the language
 * stored in the global settings and navigates to the language page when chosen.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General;
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Language;

public class LanguageConfigSummary : IConfigSummary
{
  private readonly TranslationCache _translationCache;
  private readonly LanguagesEnumerator _languagesEnumerator;
  private readonly ISetupDatabaseServiceProvider _setupDatabaseServiceProvider;

  public LanguageConfigSummary(TranslationCache translationCache, LanguagesEnumerator languagesEnumerator, ISetupDatabaseServiceProvider setupDatabaseServiceProvider)
  {
    _translationCache = translationCache;
    _languagesEnumerator = languagesEnumerator;
    _setupDatabaseServiceProvider = setupDatabaseServiceProvider;
  }

  public async Task<ConfigSummaryViewModel> GetViewModelAsync(CancellationToken cancellationToken)
  {
    var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken);

    // Single throws when the stored short name matches no language or more than one, and
    // GetRequiredService throws if the setup provider has no GlobalAppSettings; in either case no
    // card is built. isDefaultValue is always false here.
    return new ConfigSummaryViewModel(
      translation.Mapper.GetValueOrDefault("setup.languageTitle") ?? "Server language",
      _languagesEnumerator.GetAllLanguages().Single(l => l.ShortName ==
        _setupDatabaseServiceProvider.GetRequiredService<GlobalAppSettings>().GetSnapshot().GetDisplayLanguage()).LongName,
      translation.Mapper.GetValueOrDefault("setup.languageDescription") ?? "Change display language for CyveTor Server",
      "globe",
      nm => nm.NavigateTo(Urls.Language()),
      isDefaultValue: false);
  }
}
