/*
 * Backs the setup page where the core and reporting database connection strings are edited. On
 * initialization it loads the translation and reads both strings and the provider from a settings
 * snapshot. On OK it merges the edited strings into the dynamic settings and passes them to the
 * database connection handler, along with a callback that writes them to the settings file. It
 * then navigates to the URL the handler returns, but only when the setup database service provider
 * reports that it is initialized.
 */
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling;
using Oblatix.CyveTor.Server.Setup.ErrorMessageHandling;
using Oblatix.CyveTor.Server.Setup.Pages.Layouts;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Database
{
    public partial class ConnectionStrings : ComponentBase
    {
        [Inject]
        public NavigationManager NavigationManager { get; set; }

        [Inject]
        public ILogger<ConnectionStrings> Logger { get; set; }

        [Inject]
        public TranslationCache? TranslationCache { get; set; }

        [Inject]
        public SettingsFileUpdater SettingsFileUpdater { get; set; }

        [Inject]
        public DatabaseConnectionHandler DatabaseConnectionHandler { get; set; }
        
        [Inject]
        public ISetupDatabaseServiceProvider SetupDatabaseServiceProvider { get; set; }

        public Translation? Translation;
        public string? Core;
        public string? Reports;
        public string? ErrorMessage;
        /// <summary>
        /// Set while initialization or OnOk runs and cleared in their finally blocks, so it is
        /// reset even when an exception is thrown.
        /// </summary>
        public bool IsLoading;
        public string? DatabaseProvider;

        protected override async Task OnInitializedAsync()
        {
            IsLoading = true;
            // Re-renders the page with IsLoading set before the awaited work starts.
            await InvokeAsync(StateHasChanged);
            
            try
            {
                Translation = await TranslationCache.GetTranslationAsync();

                var settings = SettingsFileUpdater.GetSnapshot();
                Core = settings.Get<string?>("database.connectionString");
                Reports = settings.Get<string?>("reporting.database.connectionString");
                // A missing provider setting is shown as SQLite.
                DatabaseProvider = settings.Get<string?>("database.provider") ?? "SQLite"; 
                
                await base.OnInitializedAsync();
            }
            catch (Exception e)
            {
                // Load failures are only logged; unlike OnOk, no ErrorMessage is set here.
                Logger.LogError(e, "{Message}", e.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        public async Task OnOk()
        {
            IsLoading = true;
            await InvokeAsync(StateHasChanged);
            
            try
            {
                var settings = SettingsFileUpdater.GetSnapshot();
                var settingsDictionary = settings.GetDynamicSettings();
                
                // Update returns the dictionary to use, so the chained result is reassigned before
                // it is passed to the handler.
                settingsDictionary = settingsDictionary
                    .Update("database.connectionString", Core)
                    .Update("reporting.database.connectionString", Reports);
                
                var onOkRedirect = await DatabaseConnectionHandler.HandleExistingDatabaseAndGetNavigationUrl(
                        settingsDictionary,
                        async ct =>
                        {
                            // The callback writes the same two keys through a disposable updater
                            // and commits them with the handler's cancellation token; the updater
                            // is disposed when the callback ends.
                            using var updater = await SettingsFileUpdater.GetUpdaterAsync(ct).ConfigureAwait(false);
                            updater.Update("database.connectionString", Core);
                            updater.Update("reporting.database.connectionString", Reports);
                            await updater.CommitAsync(ct).ConfigureAwait(false);
                        })
                    .ConfigureAwait(false);
                
                // When the provider is not initialized, the page stays where it is and shows no
                // error message.
                if (SetupDatabaseServiceProvider.IsInitialized)
                {
                    NavigationManager.NavigateTo(onOkRedirect, forceLoad: false, replace: false);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "{Message}", e.Message);
                // Builds the user-facing message from the exception and the loaded translation,
                // which stays null if initialization failed before loading it.
                ErrorMessage = ErrorMessageHelper.GetMessage(e, Translation);
            }
            finally
            {
                IsLoading = false;
            }
        }
    }
}
