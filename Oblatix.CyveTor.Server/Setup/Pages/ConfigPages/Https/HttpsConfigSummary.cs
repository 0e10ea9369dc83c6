/*
 * Builds the HTTPS entry for a configuration summary. It shows yes when the stored protocol is
 * exactly https and no otherwise, together with the translated description, a lock icon and a
 * navigation action back to the HTTPS page. The translation and the settings snapshot are read
 * fresh on each call.
 */
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Https;

public class HttpsConfigSummary : IConfigSummary
{
    public HttpsConfigSummary(SettingsFileUpdater settingsFileUpdater, TranslationCache translationCache)
    {
        _settingsFileUpdater = settingsFileUpdater;
        _translationCache = translationCache;
    }

    public async Task<ConfigSummaryViewModel> GetViewModelAsync(CancellationToken cancellationToken)
    {
        var translation = await _translationCache.GetTranslationAsync(false, cancellationToken);
        var protocol = _settingsFileUpdater.GetSnapshot().Get<string>("web.host.protocol") ?? "http";
        // Each translated text falls back to built-in English when its key is missing; a missing
        // protocol setting counts as http and so shows no.
        return new ConfigSummaryViewModel("HTTPS", protocol == "https" ? translation.Mapper.GetValueOrDefault("yes") ?? "Yes" : translation.Mapper.GetValueOrDefault("no") ?? "No", translation.Mapper.GetValueOrDefault("setup.httpsDescription") ?? "Using SSL is recommended, especially if you are going to use CyveTor Server over the Internet.", "lock", navigationManager => navigationManager.NavigateTo(Urls.Https(string.Empty), forceLoad: false));
    }

    private readonly TranslationCache _translationCache;
    private readonly SettingsFileUpdater _settingsFileUpdater;
}
