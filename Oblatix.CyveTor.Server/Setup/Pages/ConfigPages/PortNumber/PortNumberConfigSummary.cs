using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;

using Microsoft.AspNetCore.Components;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.PortNumber;

/// <summary>
/// Summary card for the port. It shows "8080" when no port is stored, the same default the page
/// uses, and reports it as the default. Title and description fall back to English text when a
/// translation key is missing.
/// </summary>
public class PortNumberConfigSummary : IConfigSummary
{
  private readonly TranslationCache _translationCache;
  private readonly SettingsFileUpdater _settingsFileUpdater;

  public PortNumberConfigSummary(TranslationCache translationCache, SettingsFileUpdater settingsFileUpdater)
  {
    _translationCache = translationCache;
    _settingsFileUpdater = settingsFileUpdater;
  }

  public async Task<ConfigSummaryViewModel> GetViewModelAsync(CancellationToken cancellationToken)
  {
    var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken);
    var portNumber = _settingsFileUpdater.GetSnapshot().Get<string>("web.host.portNumber");

    return new ConfigSummaryViewModel(
      translation.Mapper.GetValueOrDefault("setup.portTitle") ?? "Port",
      portNumber ?? "8080",
      translation.Mapper.GetValueOrDefault("setup.portDescription") ?? "CyveTor Server is a web server, which responds to requests on the specified port.",
      "ethernet-port",
      nm => nm.NavigateTo(Urls.PortNumber()),
      isDefaultValue: portNumber == null);
  }
}
