/*
 * A Blazor setup page at /databaseProviders lets the user pick a database provider and choose
 * between a new or an existing database. The translation is loaded during initialization, behind a
 * loading flag. On OK, the page validates the form, resets the shared DatabaseSetupState, records
 * the provider, and asks DatabaseConnectionHandler for the URL of the next setup page. Any failure
 * sends the user to the error page.
 */
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling;
using Oblatix.CyveTor.Server.Setup.ErrorMessageHandling;
using Oblatix.CyveTor.Server.Setup.Pages.Layouts;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.Databases.Sql;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Database;

[Route("/databaseProviders")]
public partial class DatabaseProviders : ComponentBase
{
    [Inject]
    public NavigationManager NavigationManager { get; set; }

    [Inject]
    public ILogger<DatabaseProviders> Logger { get; set; }

    [Inject]
    public TranslationCache TranslationCache { get; set; }

    [Inject]
    public DatabaseConnectionHandler DatabaseConnectionHandler { get; set; }

    [Inject]
    public DatabaseSetupState DatabaseSetupState { get; set; }

    [Inject]
    public ISetupDatabaseServiceProvider SetupDatabaseServiceProvider { get; set; }

    [Inject]
    public SettingsFileUpdater SettingsFileUpdater { get; set; }

    public Translation Translation;

    /// <summary>
    /// Stays null until the user picks a provider, and IsFormValid treats null as an invalid form.
    /// </summary>
    public string SelectedDatabaseProvider;

    public bool IsLoading;
    /// <summary>
    /// Becomes true on the first OK attempt, whether or not the form passes, and is never reset
    /// here.
    /// </summary>
    public bool WasFormValidated;

    /// <summary>
    /// Defaults to true, so if no change event fires, the handler is asked to create a new
    /// database.
    /// </summary>
    private bool _createNewDatabase = true;

    protected override async Task OnInitializedAsync()
    {
        IsLoading = true;
        await InvokeAsync(StateHasChanged); // first render of loading indicator before actual content rendering, which may take a while
        Translation = await TranslationCache.GetTranslationAsync();
        IsLoading = false;
        await base.OnInitializedAsync();
    }

    private async Task OnOk()
    {
        if (!IsFormValid())
        {
            return;
        }
        IsLoading = true;

        try
        {
            // Clears state left from an earlier pass through the setup pages before the new
            // provider is recorded.
            DatabaseSetupState.Clear();
            DatabaseSetupState.DatabaseProvider = SelectedDatabaseProvider;

            // The next page depends on both the provider and the new-or-existing choice.
            var navigationUrl = await DatabaseConnectionHandler.HandleDatabaseProviderSelectedAndGetNavigationUrlAsync(SelectedDatabaseProvider, _createNewDatabase);
            NavigationManager.NavigateTo(navigationUrl);
        }
        catch (Exception e)
        {
            // Errors are logged and shown on the error page, which links back to this page; the
            // loading flag is reset below so the form can be used again.
            Logger.LogError(e, null);
            NavigationManager.NavigateTo(Urls.Error(e.GetMessage(Translation), Urls.DatabaseProviders()));
        }

        IsLoading = false;
    }

    private void OnChange(ChangeEventArgs args)
    {
        if (args.Value != null)
        {
            // Only the exact value "new" selects creation and any other value sets false, while a
            // null value keeps the previous choice.
            _createNewDatabase = args.Value.ToString() == "new";
        }
    }

    private bool IsFormValid()
    {
        WasFormValidated = true;
        return SelectedDatabaseProvider != null;
    }
}
