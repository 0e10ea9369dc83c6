/*
 * Setup page for the port the web host listens on, with an optional Windows firewall rule for it.
 * When the setup database is ready, OnInitializedAsync loads the translations and puts the stored
 * port into PortInput. The text box binds through PortInput's validating setter, and the radio
 * buttons set _setFirewall. OnOk writes the port to the settings file and, if asked, runs netsh
 * through an elevated cmd.exe. It navigates to the index page only when that step left no
 * ErrorMessage.
 */
using System.Diagnostics;

using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.Pages.Layouts;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.PortNumber;

[Route("/portNumber")]
public class PortNumber : ComponentBase
{
  [Inject]
  public NavigationManager NavigationManager
  {
    get;
    set;
  } = null!;

  [Inject]
  public ISetupDatabaseServiceProvider SetupDatabaseServiceProvider
  {
    get;
    set;
  } = null!;

  [Inject]
  public ILogger<PortNumber> Logger
  {
    get;
    set;
  } = null!;

  [Inject]
  public TranslationCache TranslationCache
  {
    get;
    set;
  } = null!;

  [Inject]
  public SettingsFileUpdater SettingsFileUpdater
  {
    get;
    set;
  } = null!;

  public Translation Translation = null!;
  public bool IsLoading;
  public string? ErrorMessage;
  private string _portInput = "8080";
  /// <summary>
  /// Starts false to match the "no" radio button, which is rendered checked.
  /// </summary>
  private bool _setFirewall;

  /// <summary>
  /// The setter keeps a new value only if it parses as a port number, 1 to 65535. Anything else
  /// leaves the previous text unchanged, so typing "80a" or "70000" keeps "8080".
  /// </summary>
  private string PortInput
  {
    get => _portInput;
    set
    {
      if (int.TryParse(value, out var port) && port is >= 1 and <= 65535)
        _portInput = value;
    }
  }

  protected override async Task OnInitializedAsync()
  {
    // If database is not configured, don't initialize the page.
    if (!SetupDatabaseServiceProvider.IsInitialized)
      return;

    IsLoading = true;
    await InvokeAsync(StateHasChanged);

    // When the database is not initialized the method returns before this point, so Translation
    // stays null; every lookup in the render methods therefore uses ?. .
    Translation = await TranslationCache.GetTranslationAsync();
    var portSetting = SettingsFileUpdater.GetSnapshot().Get<string>("web.host.portNumber");
    // This goes through the setter, so a missing, non-numeric or out-of-range stored value keeps
    // the "8080" default.
    PortInput = portSetting;

    IsLoading = false;
    await base.OnInitializedAsync();
  }

  private void OnChange(ChangeEventArgs a)
  {
    if (a.Value == null)
      return;

    // Both radio buttons share this handler, and only the "yes" value turns the firewall step on.
    _setFirewall = a.Value.ToString() == "yes";
  }

  /// <summary>
  /// Reports failure by setting ErrorMessage instead of throwing, and OnOk checks it before leaving
  /// the page.
  /// </summary>
  private void SetFirewall(string port, string appName = "CyraRel", string protocol = "TCP")
  {
    try
    {
      // Any rule with the same name is deleted first, so repeated runs leave one rule for the
      // current port. In cmd, & runs the add even when there was no rule to delete.
      var command
        = @$"netsh advfirewall firewall delete rule name=""{appName}"" & netsh advfirewall firewall add rule" +
          @$" name={appName} protocol={protocol} dir=in localport={port} action=allow";

      ExecuteCmdCommand(command, "");
    }
    catch (Exception e)
    {
      Logger.LogError(e, e.Message);
      ErrorMessage = Translation?.Mapper.GetValueOrDefault("setup.errorSettingFirewall");
    }
  }

  /// <summary>
  /// Runs command in cmd.exe and blocks until it ends. Verb runas with UseShellExecute asks Windows
  /// for elevation. /K would keep the shell open, so the appended &amp; exit closes it once the
  /// command finishes. A caller can pass its own Process, which is started as given and not
  /// disposed here.
  /// </summary>
  public static void ExecuteCmdCommand(string command, string workingDir = "", Process? process = null)
  {
    var passedProcess = process;
    process ??= new Process
    {
      StartInfo = new ProcessStartInfo
      {
        WindowStyle = ProcessWindowStyle.Hidden,
        FileName = "cmd.exe",
        // IMPORTANT: Disables E_ACCESSDENIED
        UseShellExecute = true,
        Verb = "runas",
        Arguments = " /K " + command + " & exit",
        WorkingDirectory = workingDir
      }
    };

    // Only a Process made here is disposed; one passed in stays the caller's.
    using var createdProcess = passedProcess == null ? process : null;

    process.Start();
    // WaitForExit keeps OnOk from navigating away before netsh has finished.
    process.WaitForExit();
  }

  private async Task OnOk()
  {
    IsLoading = true;
    ErrorMessage = null;
    await InvokeAsync(StateHasChanged);
    try
    {
      using (var updater = await SettingsFileUpdater.GetUpdaterAsync())
      {
        // PortInput holds only a value that passed the setter check, or "8080". The port is
        // committed before the firewall step, so a firewall failure keeps the new port saved while
        // the page stays open showing the error.
        updater.Update("web.host.portNumber", PortInput, UpdateOptions.UpdateIfEqualToDefault);
        await updater.CommitAsync();

        if (_setFirewall)
          SetFirewall(PortInput);

        if (string.IsNullOrEmpty(ErrorMessage))
          NavigationManager.NavigateTo(Urls.Index());
      }
    }
    finally
    {
      // Runs on every exit, including after navigation or an exception from the settings updater.
      IsLoading = false;
    }
  }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenComponent<SettingsLayout>(0);
    builder.AddComponentParameter(1, "Title", Translation?.Mapper.GetValueOrDefault("setup.portTitle"));
    builder.AddComponentParameter(2, "Description",
      Translation?.Mapper.GetValueOrDefault("setup.portDescription") + " " +
      Translation?.Mapper.GetValueOrDefault("setup.firewallDescription"));
    builder.AddComponentParameter(3, "OnOk", new Func<Task>(OnOk));
    builder.AddAttribute(4, "ChildContent", new RenderFragment(BuildContent));
    builder.CloseComponent();
  }

  private void BuildContent(RenderTreeBuilder builder)
  {
    builder.OpenElement(5, "div");
    builder.AddAttribute(6, "class", "d-flex flex-column gap-12px");

    builder.OpenElement(7, "label");
    builder.AddContent(8, Translation?.Mapper.GetValueOrDefault("setup.portNumber"));
    builder.AddMarkupContent(9, ": ");
    builder.OpenElement(10, "input");
    builder.AddAttribute(11, "type", "text");
    builder.AddAttribute(12, "placeholder", "8080");
    builder.AddAttribute(13, "value", BindConverter.FormatValue(PortInput));
    // CreateBinder routes each change through the PortInput setter, so invalid text such as "0" is
    // dropped and PortInput keeps the last valid port.
    builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, value => PortInput = value, PortInput));
    builder.SetUpdatesAttributeName("value");
    builder.CloseElement();
    builder.CloseElement();

    // Firewall choices are offered only on Windows. Elsewhere _setFirewall stays false, so OnOk
    // skips the netsh step.
    if (SystemInfo.Current.IsWindows())
    {
      builder.OpenElement(15, "p");
      builder.AddAttribute(16, "class", "m-0");
      builder.AddContent(17, Translation?.Mapper.GetValueOrDefault("setup.windowsFirewallDescription"));
      builder.CloseElement();

      builder.OpenElement(19, "div");
      builder.OpenElement(20, "label");
      builder.OpenElement(21, "input");
      builder.AddAttribute(22, "type", "radio");
      builder.AddAttribute(23, "name", "configureFirewall");
      builder.AddAttribute(24, "value", "yes");
      builder.AddAttribute(25, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
      builder.CloseElement();
      builder.AddMarkupContent(26, " ");
      builder.AddContent(27, Translation?.Mapper.GetValueOrDefault("yes"));
      builder.CloseElement();
      builder.OpenElement(29, "p");
      builder.AddAttribute(30, "class", "ps-32px radio-helper-text");
      builder.AddContent(31, Translation?.Mapper.GetValueOrDefault("setup.configureFirewallOption"));
      builder.CloseElement();
      builder.CloseElement();

      builder.OpenElement(33, "div");
      builder.OpenElement(34, "label");
      builder.OpenElement(35, "input");
      builder.AddAttribute(36, "type", "radio");
      builder.AddAttribute(37, "id", "no");
      builder.AddAttribute(38, "name", "configureFirewall");
      builder.AddAttribute(39, "value", "no");
      builder.AddAttribute(40, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
      builder.AddAttribute(41, "checked");
      builder.CloseElement();
      builder.AddMarkupContent(42, " ");
      builder.AddContent(43, Translation?.Mapper.GetValueOrDefault("no"));
      builder.CloseElement();
      builder.OpenElement(45, "p");
      builder.AddAttribute(46, "class", "ps-32px radio-helper-text");
      builder.AddContent(47, Translation?.Mapper.GetValueOrDefault("setup.dontConfigureFirewallOption"));
      builder.CloseElement();
      builder.CloseElement();
    }

    builder.OpenElement(48, "p");
    builder.AddAttribute(49, "class", "m-0");
    builder.AddContent(50, Translation?.Mapper.GetValueOrDefault("setup.assignedPortWarning"));
    builder.CloseElement();

    // Shows the failure text set by SetFirewall; OnOk clears it at the start of each attempt.
    if (!string.IsNullOrEmpty(ErrorMessage))
    {
      builder.OpenElement(51, "p");
      builder.AddAttribute(52, "class", "input-error-message");
      builder.AddContent(53, ErrorMessage);
      builder.CloseElement();
    }

    builder.CloseElement();
  }
}
