/*
 * Builds the administrators card for the setup summary: the number of administrators as its value,
 * a translated title and description with English fallbacks when a key is missing, an icon name,
 * and a click action that navigates to the add-administrator page. The last argument is true only
 * when the count is zero.
 */
using Oblatix.CyveTor.Server.TranslationServices;
using Microsoft.AspNetCore.Components;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Administrators;

public class AddAdministratorConfigSummary : IConfigSummary
{
    private readonly SetupAdministrationService _setupAdministrationService;
    private readonly TranslationCache _translationCache;

    public AddAdministratorConfigSummary(TranslationCache translationCache, SetupAdministrationService setupAdministrationService)
    {
        _translationCache = translationCache;
        _setupAdministrationService = setupAdministrationService;
    }

    public async Task<ConfigSummaryViewModel> GetViewModelAsync(CancellationToken cancellationToken)
    {
        var administrators = await _setupAdministrationService.GetAdministratorsAsync(cancellationToken).ConfigureAwait(false);
        var administratorsCount = administrators.Length;
        var translation = await _translationCache.GetTranslationAsync(false, cancellationToken);
        return new(
            translation.Mapper.GetValueOrDefault("setup.adminTitle") ?? "Administrators",
            administratorsCount.ToString(),
            translation.Mapper.GetValueOrDefault("setup.adminDescription") ?? "You can have more than 1 administration.",
            "user-cog-2",
            a => a.NavigateTo(Urls.AddAdministrator(), false, false),
            null,
            administratorsCount < 1);
    }
}
