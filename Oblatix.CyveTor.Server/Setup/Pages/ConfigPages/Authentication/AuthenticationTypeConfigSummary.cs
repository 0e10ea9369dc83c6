/*
 * Builds the authentication card for the setup summary: a translated title, a label for the
 * current authentication mode, a description, the fixed "users" value and an action that opens the
 * authentication page. Each text falls back to an English default when the translation has no
 * entry for its key. The mode comes from a new settings snapshot on every call, so the card
 * reflects the latest commit.
 */
using Oblatix.CyveTor.Server.Setup.DatabaseHandling;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.AspNetCore.Components;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Authentication;

public class AuthenticationTypeConfigSummary : IConfigSummary
{
    private readonly SettingsFileUpdater _settingsFileUpdater;
    private readonly TranslationCache _translationCache;

    public AuthenticationTypeConfigSummary(
        SettingsFileUpdater settingsFileUpdater,
        TranslationCache translationCache)
    {
        _settingsFileUpdater = settingsFileUpdater;
        _translationCache = translationCache;
    }

    public async Task<ConfigSummaryViewModel> GetViewModelAsync(CancellationToken cancellationToken)
    {
        var t = await _translationCache.GetTranslationAsync(fallbackToDefault: false, cancellationToken);
        var snapshot = _settingsFileUpdater.GetSnapshot();

        return new ConfigSummaryViewModel(
            t.Mapper.GetValueOrDefault("setup.authTitle") ?? "Authentication",
            snapshot.IsWindowsAuthentication()
                ? t.Mapper.GetValueOrDefault("setup.windowsUsers") ?? "Windows users"
                : t.Mapper.GetValueOrDefault("setup.cyraRelUsers") ?? "CyveTor Server users",
            t.Mapper.GetValueOrDefault("setup.authDescription") ?? "Use “Windows users” if this machine and users are part of the same domain.",
            "users",
            nav => nav.NavigateTo(Urls.Authentication("")));
    }
}
