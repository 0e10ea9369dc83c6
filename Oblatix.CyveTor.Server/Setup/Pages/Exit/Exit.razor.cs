/*
 * Runs the setup's exit page. On initialization it loads the translation if the setup database is
 * ready, reads the server URL from the current settings snapshot, and checks whether the Windows
 * service is installed. Once that has finished, each later render starts a background task. The
 * task asks the host to stop, stops all startup services within one minute, and registers a
 * callback that starts the Windows service after the host has stopped. The `_initFinished` flag is
 * the only state linking the two phases.
 */
using Oblatix.CyveTor.Server.Host.WindowsService;
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Extensions;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Server.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Oblatix.CyveTor.Server.Setup.Pages.Layouts;

namespace Oblatix.CyveTor.Server.Setup.Pages.Exit;

[Layout(typeof(ExitLayout))]
[Route("/exit")]
public partial class Exit : ComponentBase
{
    [Inject] public IHostApplicationLifetime ApplicationLifetime { get; set; }
    [Inject] public ISetupDatabaseServiceProvider SetupDatabaseServiceProvider { get; set; }
    [Inject] public TranslationCache TranslationCache { get; set; }
    [Inject] public StartupServiceController StartupServiceController { get; set; }
    [Inject] public SettingsFileUpdater SettingsFileUpdater { get; set; }
    [Inject] public IJSRuntime JsRuntime { get; set; }
    [Inject] public ILogger<Exit> Logger { get; set; }

    public Translation Translation;
    public string ServerUrl = "";
    public bool IsInstalledAsService;
    private bool _initFinished;

    protected override async Task OnInitializedAsync()
    {
        // The whole initialization runs on a thread-pool task. `_initFinished` is set only after
        // it completes, so renders that happen earlier skip the shutdown logic.
        await Task.Run(async () =>
        {
            // When the setup database is not initialized, `Translation` stays null and the markup
            // has to cope with that.
            if (SetupDatabaseServiceProvider.IsInitialized)
                Translation = await TranslationCache.GetTranslationAsync();

            ServerUrl = new WebHostConfiguration(SettingsFileUpdater.GetSnapshot()).Url;

            // The `OperatingSystem` check short-circuits, so `WindowsServiceHelper` is queried
            // only on Windows.
            IsInstalledAsService = OperatingSystem.IsWindows() && WindowsServiceHelper.IsInstalled();
            if (IsInstalledAsService)
            {
                await JsRuntime.InvokeVoidAsync("load3Seconds");
            }
        });
        _initFinished = true;
    }

    protected override void OnAfterRender(bool firstRender)
    {
        if (_initFinished)
        {
            // This is fire-and-forget through `Forget`, so rendering is never blocked. Every
            // exception inside is caught and logged rather than surfacing in the renderer.
            Task.Run(async () =>
            {
                try
                {
                    // Skips `StopApplication` when a stop has already been requested.
                    if (!ApplicationLifetime.ApplicationStopping.IsCancellationRequested)
                    {
                        Logger.LogInformation("Stopping application");
                        ApplicationLifetime.StopApplication();
                    }
                    // A failure here is only logged, so the restart callback below is still
                    // registered.
                    try
                    {
                        await StartupServiceController.StopAllServicesAsync(TimeSpan.FromMinutes(1), CancellationToken.None);
                    }
                    catch(Exception e)
                    {
                        Logger.LogError(e, "Error stopping all services");
                    }
                    // If `ApplicationStopped` has already fired, `Register` runs the callback
                    // immediately, so the restart check is not lost.
                    ApplicationLifetime.ApplicationStopped.Register(() =>
                    {
                        // The service is started only when it is installed and not already
                        // running.
                        if (OperatingSystem.IsWindows() && WindowsServiceHelper.IsInstalled() && !WindowsServiceHelper.IsRunning())
                        {
                            Logger.LogInformation("Starting CyveTor Server");
                            WindowsServiceHelper.Start();
                        }
                    });
                }
                catch(Exception e)
                {
                    Logger.LogError(e, "Error on after render Exit");
                }
            }).Forget();
        }
    }
}
