/*
 * Builds the setup summary card for running the server as a Windows service. GetViewModelAsync
 * checks the installed services for an exact name match, looks up translated texts with English
 * fallbacks, and picks the card's value, action and button text by whether that service exists.
 * The chosen action calls Install or Uninstall, and each of these turns a false result from the
 * helper into a UserDisplayException that carries a translation key.
 */
using Oblatix.CyveTor.Server.Host.WindowsService;
using Oblatix.CyveTor.Server.Setup.ErrorMessageHandling;
using Oblatix.CyveTor.Server.TranslationServices;

using Microsoft.AspNetCore.Components;

using System.Runtime.Versioning;
using System.ServiceProcess;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.InstallAsService;

/// <summary>
/// Windows-only summary card showing whether a service named "CyveTor Server" exists, with an
/// action to install or uninstall it.
/// </summary>
[SupportedOSPlatform("windows")]
public class InstallAsServiceConfigSummary : IConfigSummary
{
  private readonly TranslationCache _translationCache;

  public InstallAsServiceConfigSummary(TranslationCache translationCache)
  {
    _translationCache = translationCache;
  }

  public async Task<ConfigSummaryViewModel> GetViewModelAsync(CancellationToken cancellationToken)
  {
    var services = ServiceController.GetServices();
    // The match is exact and case-sensitive. With no match, service is null, which the rest of the
    // method reads as not installed.
    var service = services.FirstOrDefault(a => a.ServiceName == "CyveTor Server");
    // Only whether the service exists is used below, so every controller is released here.
    foreach (var controller in services)
      controller.Dispose();
    var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken);

    // When the service is absent, the card offers Install and the last argument, true, marks that
    // state as the default. Once the service is installed, the card offers Uninstall instead.
    return new ConfigSummaryViewModel(
      translation.Mapper.GetValueOrDefault("setup.installedAsServiceTitle") ?? "Installed as service",
      service != null
        ? translation.Mapper.GetValueOrDefault("yes") ?? "Yes"
        : (translation.Mapper.GetValueOrDefault("no") ?? "No"),
      translation.Mapper.GetValueOrDefault("setup.installedAsServiceDescription") ?? "If CyveTor Server is installed as a service, it will be started with OS start. " +
      "If it is not installed as a service, you have to start it manually.",
      "monitor-check",
      service == null ? _ => Install() : _ => Uninstall(),
      service == null
        ? translation.Mapper.GetValueOrDefault("setup.installAsServiceButtonText")
        : translation.Mapper.GetValueOrDefault("setup.uninstallAsServiceButtonText"),
      service == null);
  }

  private static void Install()
  {
    var success = WindowsServiceHelper.Install();
    if (!success)
      throw new UserDisplayException("setup.errorInstallingService");
  }

  private static void Uninstall()
  {
    var success = WindowsServiceHelper.Uninstall();
    if (!success)
      throw new UserDisplayException("setup.errorUninstallingService");
  }
}
