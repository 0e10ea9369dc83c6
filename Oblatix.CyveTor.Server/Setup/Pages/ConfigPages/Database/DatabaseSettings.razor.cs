/*
 * A Blazor setup page that collects a server name, credentials and two database names, then sends
 * them to a connection handler that either creates new databases or uses existing ones. The
 * handler returns a URL, and the page navigates there. On initialization the page loads a
 * translation, accepts only the MsSql and PostgreSql providers from the shared setup state, and
 * fills in default values. An unsupported provider sends the user back to the provider selection
 * page. OnOk validates the form first and then builds the connection info. IsLoading and
 * ErrorMessage drive what the page renders.
 */
using Oblatix.CyveTor.Server.Setup.DatabaseHandling;
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.ErrorMessageHandling;
using Oblatix.CyveTor.Server.TranslationServices;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Database;

public partial class DatabaseSettings : ComponentBase
{
    /// <summary>
    /// Bound from the "newDb" query value. When true, OnOk creates the databases using the admin
    /// credentials from setup state. When false, it connects to existing databases.
    /// </summary>
    [SupplyParameterFromQuery(Name = "newDb")]
    [Parameter]
    public bool NewDatabase { get; set; }

    public Translation? Translation;
    public string CoreDbName = "";
    public string ReportsDbName = "";
    public string Password = "";
    public string Username = "";
    public bool WasFormValidated;
    public bool IsLoading;
    public string ErrorMessage = null!;
    public string ServerName { get; set; } = null!;
    public CancellationTokenSource CancellationTokenSource = null!;    
    private string _databaseProvider = null!;

    protected override async Task OnInitializedAsync()
    {
        IsLoading = true;
        await InvokeAsync(StateHasChanged);
        
        try
        {
            Translation = await TranslationCache.GetTranslationAsync(false, CancellationToken.None);

            switch (DatabaseSetupState.DatabaseProvider)
            {    
                case "MsSql":
                case "PostgreSql": break;
                // The catch block below matches this message text to trigger the redirect, so
                // changing the wording disables that redirect.
                default: throw new InvalidOperationException("Database provider not supported: " + DatabaseSetupState.DatabaseProvider);
            }
                    
            _databaseProvider = DatabaseSetupState.DatabaseProvider;
            // A server name already stored in setup state takes precedence. Otherwise MsSql
            // defaults to "localhost" and PostgreSql to "localhost:5432".
            ServerName = DatabaseSetupState.ServerName ?? (DatabaseSetupState.DatabaseProvider == "MsSql" ? "localhost" : "localhost:5432");
            CancellationTokenSource = new CancellationTokenSource();
            
            CoreDbName = DatabaseTypeFullName.CyveTorCore;
            ReportsDbName = DatabaseTypeFullName.CyveTorReports;
            Username = "cyvetoruser";
        }
        catch (Exception e)
        {
            Logger.LogError(e, e.Message);
            
            // Only the unsupported-provider case navigates away. Any other failure is logged and
            // the page stays open with whatever fields were set before the exception.
            if (e.Message.Contains("Database provider not supported"))
            {
                NavigationManager.NavigateTo(Urls.DatabaseProviders());
            }
        }
        finally
        {
            IsLoading = false;
            await base.OnInitializedAsync();
        }
    }

    protected override bool ShouldRender()
    {
        // Renders while IsLoading is true even when the base check would skip rendering.
        return base.ShouldRender() || IsLoading;
    }

    public async Task OnOk()
    {
        if (!IsFormValid()) return;
        
        IsLoading = true;
        ErrorMessage = string.Empty;
        await InvokeAsync(StateHasChanged);

        try
        {
            // A cancelled source stays cancelled, so a new one is created to keep the next attempt
            // from being cancelled at once.
            if (CancellationTokenSource.IsCancellationRequested) CancellationTokenSource = new();

            var connectionInfo = new DatabaseSetupConnectionInfo(
                _databaseProvider,
                ServerName,
                Username,
                Password,
                CoreDbName,
                ReportsDbName);

            var navigationUrl = NewDatabase
                ? await DatabaseConnectionHandler.HandleCreateDatabaseAndGetNavigationUrl(connectionInfo,
                    DatabaseSetupState.AdminUsername, DatabaseSetupState.AdminPassword,
                    CancellationTokenSource.Token)
                : await DatabaseConnectionHandler.HandleExistingDatabaseAndGetNavigationUrl(connectionInfo,
                    CancellationTokenSource.Token);

            NavigationManager.NavigateTo(navigationUrl);
        }
        catch (Exception e)
        {
            ErrorMessage = ErrorMessageHelper.GetMessage(e, Translation!);
            Logger.LogError(e, e.Message);
        }
        finally
        {
            // Reset in finally so the loading state ends after both success and failure.
            IsLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }
    
    private bool IsFormValid()
    {
        // Recorded before any check, so it is set even when validation fails.
        WasFormValidated = true;
        
        // Equal names are rejected with a translated message only when both names are non-empty.
        // For example, "A" and "A" returns false with that message. Empty names fall through to
        // the checks below and return false without setting a message.
        if (!string.IsNullOrEmpty(CoreDbName) && !string.IsNullOrEmpty(ReportsDbName) && CoreDbName == ReportsDbName)
        {
            ErrorMessage = Translation?.Mapper.GetValueOrDefault("setup.namesOfDbCanNotBeIdentical")!;
            return false;
        }
        
        return !string.IsNullOrEmpty(ServerName)
               && !string.IsNullOrEmpty(CoreDbName)
               && !string.IsNullOrEmpty(ReportsDbName)
               && !string.IsNullOrEmpty(Username)
               && !string.IsNullOrEmpty(Password);
    }
}
