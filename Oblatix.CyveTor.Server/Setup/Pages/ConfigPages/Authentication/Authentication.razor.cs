/*
 * A setup page lets the operator choose between Windows and CyveTor authentication and saves the
 * choice in the settings file. If the setup database provider is initialized, startup loads the
 * translation and reads "web.authentication.type" from a settings snapshot. OK writes the choice
 * through an updater, commits it and returns to the index page. IsLoading brackets both steps so
 * the view can show progress.
 */
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.Pages.Layouts;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Authentication;

[Route("/authentication")]
public partial class Authentication
{
    [Inject]
    public required NavigationManager NavigationManager { get; set; }

    [Inject]
    public required ISetupDatabaseServiceProvider SetupDatabaseServiceProvider { get; set; }

    [Inject]
    public required ILogger<Authentication> Logger { get; set; }

    [Inject]
    public required TranslationCache TranslationCache { get; set; }

    [Inject]
    public required SettingsFileUpdater SettingsFileUpdater { get; set; }

    public Translation? Translation;
    public bool IsWindows;
    public string? AuthenticationType = null;
    public bool IsLoading = false;

    protected override async Task OnInitializedAsync()
    {
        if (!SetupDatabaseServiceProvider.IsInitialized)
            return;

        IsLoading = true;
        // Renders the loading state before the awaited work starts.
        await InvokeAsync(StateHasChanged);

        try
        {
            Translation = await TranslationCache.GetTranslationAsync(fallbackToDefault: false, cancellationToken: CancellationToken.None);

            var type = SettingsFileUpdater.GetSnapshot().Get<string>("web.authentication.type");
            // A missing setting counts as Windows, and any other stored value selects CyveTor. For
            // example, null gives "Windows", while "CyveTor" gives IsWindows false.
            IsWindows = type is null or "Windows";
            AuthenticationType = IsWindows ? "Windows" : "CyveTor";

            await base.OnInitializedAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, ex.Message);
        }
        finally
        {
            // Cleared on success or failure, so the page never stays stuck in loading.
            IsLoading = false;
        }
    }

    private void OnChange(ChangeEventArgs args)
    {
        // The value comes from the radio inputs, "Windows" or "CyveTor"; a null value keeps the
        // previous choice.
        if (args.Value is not null)
            AuthenticationType = args.Value.ToString();
    }

    private async Task OnOk()
    {
        IsLoading = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            using var updater = await SettingsFileUpdater.GetUpdaterAsync(CancellationToken.None);
            // Windows is written as null, matching the initializer, which reads a null or missing
            // value as Windows.
            updater.Update("web.authentication.type", AuthenticationType == "Windows" ? null : AuthenticationType, UpdateOptions.RemoveIfNull);
            await updater.CommitAsync(CancellationToken.None);
            NavigationManager.NavigateTo(Urls.Index(), forceLoad: false, replace: false);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, ex.Message);
            // Reset only on failure, because on success the page navigates away.
            IsLoading = false;
        }
    }
}
