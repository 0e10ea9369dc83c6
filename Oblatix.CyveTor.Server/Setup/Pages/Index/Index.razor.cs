/*
 * Admin-only setup landing page that shows one summary per injected `IConfigSummary`. On
 * initialization, if the setup database is ready, it subscribes to the loading observable so
 * progress text updates while it loads the translation and builds the view models in injection
 * order. If the database is not ready, it renders with empty summaries. `ExecuteActionAsync` runs
 * a navigation action on a background task and then rebuilds the summaries, sending any failure to
 * the error page with the index as return target. The subscription lives until `Dispose`.
 */
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.ErrorMessageHandling;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System.Reactive.Linq;

namespace Oblatix.CyveTor.Server.Setup.Pages.Index;

[Authorize(Roles = "Admin")]
[Route("/")]
public partial class Index : ComponentBase, IDisposable
{
    [Inject] public ISetupDatabaseServiceProvider SetupDatabaseServiceProvider { get; set; }
    [Inject] public NavigationManager NavigationManager { get; set; }
    [Inject] public TranslationCache TranslationCache { get; set; }
    [Inject] public ILogger<Index> Logger { get; set; }
    [Inject] public IConfigSummary[] ConfigSummaries { get; set; }
    [Inject] public SettingsFileUpdater SettingsFileUpdater { get; set; }
    [Inject] public IObservable<LoadingContextChanged> LogObservable { get; set; }
    [Inject] public IJSRuntime JsRuntime { get; set; }

    public Translation Translation;
    public ConfigSummaryViewModel[] ConfigSummaryViewModel = [];
    public bool IsLoading;
    public string LoadingText;
    private IDisposable _loadingSubscription;

    protected override async Task OnInitializedAsync()
    {
        // Returning here leaves `IsLoading` false, creates no subscription, leaves `Translation`
        // null and keeps the empty summary array.
        if (!SetupDatabaseServiceProvider.IsInitialized)
            return;

        IsLoading = true;
        // Renders the loading state before the first await, so it is visible while data loads.
        await InvokeAsync(StateHasChanged);

        try
        {
            // Subscribed before loading starts so that `LoadingText` changes during translation
            // and summary loading reach the page.
            _loadingSubscription = LogObservable.Subscribe(OnLoadingContextChanged);
            Translation = await TranslationCache.GetTranslationAsync();
            var summaries = new List<ConfigSummaryViewModel>();
            // Summaries are awaited one after another. If one throws, the field keeps its empty
            // array, because assignment happens only after the loop.
            foreach (var configSummary in ConfigSummaries)
            {
                summaries.Add(await configSummary.GetViewModelAsync());
            }
            ConfigSummaryViewModel = summaries.ToArray();
        }
        catch (Exception e)
        {
            // Errors are only logged here, and the page still renders.
            Logger.LogError(e, e.Message);
        }
        finally
        {
            // Runs in `finally` so the loading state is cleared even when loading fails.
            await base.OnInitializedAsync();
            IsLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task ExecuteActionAsync(Action<NavigationManager> action)
    {
        // The local function binds `NavigationManager`, giving `Task.Run` a parameterless
        // delegate.
        void UiAction() => action.Invoke(NavigationManager);
        try
        {
            IsLoading = true;
            await InvokeAsync(StateHasChanged);
            await Task.Run(UiAction);
            var summaries = new List<ConfigSummaryViewModel>();
            foreach (var configSummary in ConfigSummaries)
            {
                summaries.Add(await configSummary.GetViewModelAsync());
            }
            ConfigSummaryViewModel = summaries.ToArray();
        }
        catch (Exception e)
        {
            Logger.LogError(e, e.Message);
            // The error URL carries the message and uses the index page as the return target.
            NavigationManager.NavigateTo(Urls.Error(e.GetMessage(Translation), Urls.Index()));
        }
        finally
        {
            IsLoading = false;
        }
    }

    public void OnLoadingContextChanged(LoadingContextChanged loadingContextChanged)
    {
        LoadingText = loadingContextChanged.LoadingText;
        // `InvokeAsync` queues the re-render on the component's dispatcher whatever thread the
        // notification arrives on. The returned task is not awaited.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Ignores `firstRender`, so icons are created after every render, including markup added
    /// later.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender) => await JsRuntime.InvokeVoidAsync("createLucideIcons");

    /// <summary>
    /// Null-conditional because the subscription exists only when initialization got past the
    /// database check.
    /// </summary>
    public void Dispose() => _loadingSubscription?.Dispose();
}
