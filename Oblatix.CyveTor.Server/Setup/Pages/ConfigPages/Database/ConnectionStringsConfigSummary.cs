/*
 * Supplies the database entry for the setup configuration summary. The view model holds a
 * translated title, the configured provider, a description that is filled only for SQLite, the key
 * "database", and an action that navigates to the connection strings page.
 */
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.AspNetCore.Components;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Database;

public class ConnectionStringsConfigSummary : IConfigSummary
{
    private readonly TranslationCache _translationCache;
    private readonly SettingsFileUpdater _settingsFileUpdater;

    public ConnectionStringsConfigSummary(
        TranslationCache translationCache,
        SettingsFileUpdater settingsFileUpdater)
    {
        _translationCache = translationCache;
        _settingsFileUpdater = settingsFileUpdater;
    }

    public async Task<ConfigSummaryViewModel> GetViewModelAsync(CancellationToken cancellationToken)
    {
        var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken);
        var currentSettings = _settingsFileUpdater.GetSnapshot();
        // The provider is read twice from the same snapshot, each time defaulting to "SQLite". A
        // missing setting therefore both shows as SQLite and gets the SQLite recommendation, while
        // any other provider gets an empty description. Translated texts fall back to built-in
        // English text when the mapper has no entry.
        return new ConfigSummaryViewModel(
            translation.Mapper.GetValueOrDefault("setup.databaseTitle") ?? "Database",
            currentSettings.Get<string?>("database.provider") ?? "SQLite",
            (currentSettings.Get<string?>("database.provider") ?? "SQLite") == "SQLite"
                ? translation.Mapper.GetValueOrDefault("setup.databaseDescription") ?? "We recommend SQLite for up to 5 users. For more than 5 users please use MS SQL or PostgreSQL"
                : "",
            "database",
            (NavigationManager navigationManager)=> navigationManager.NavigateTo(Urls.ConnectionStrings()));
    }
}
