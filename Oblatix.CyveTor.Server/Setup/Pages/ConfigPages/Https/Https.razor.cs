/*
 * Presents a setup page that lets the user require HTTPS and pick a certificate from the local
 * machine's personal store, then applies that choice. On initialization it loads the certificate
 * list, the translation and the current protocol setting. The checkbox and select bind into the
 * public fields at the end of the class. OnOk writes the protocol setting and, when HTTPS is on
 * and a certificate is chosen, replaces the HTTP.sys SSL binding for the configured port through
 * netsh before returning to the index page. ErrorMessage and IsLoading are shared by both paths
 * and drive what the render tree shows.
 */
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.ErrorMessageHandling;
using Oblatix.CyveTor.Server.Setup.Pages.Layouts;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Https;

/// <summary>
/// Pairs a certificate with the text shown for it in the select; the select's value is the
/// certificate serial number, not this title.
/// </summary>
public class CertificateOption
{
    public string Title { get; set; }
    public X509Certificate2 Certificate { get; set; }
}

[Route("/https")]
public class Https : ComponentBase
{
    [Inject]
    public NavigationManager NavigationManager { get; set; }

    [Inject]
    public ISetupDatabaseServiceProvider SetupDatabaseServiceProvider { get; set; }

    [Inject]
    public ILogger<Https> Logger { get; set; }

    [Inject]
    public TranslationCache TranslationCache { get; set; }

    [Inject]
    public SettingsFileUpdater SettingsFileUpdater { get; set; }

    /// <summary>
    /// Does nothing while the setup database is not initialized, leaving Certificates null and
    /// Translation unset; rendering and OnOk both fall back when Certificates is null.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!SetupDatabaseServiceProvider.IsInitialized)
        {
            return;
        }

        IsLoading = true;
        // Renders once with IsLoading set before the slower store and translation reads.
        await InvokeAsync(StateHasChanged);

        try
        {
            // The single-argument constructor uses the personal (My) store of the local machine;
            // the list is copied to an array while the store is still open.
            using var store = new X509Store(StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            Certificates = store.Certificates.Select(certificate => new CertificateOption
            {
                Title = certificate.Subject ?? "",
                Certificate = certificate
            }).ToArray();

            Translation = await TranslationCache.GetTranslationAsync(false, CancellationToken.None);
            // Only the exact value https turns the checkbox on; a missing key reads as http, so
            // any other value leaves it off.
            OnlyHttps = (SettingsFileUpdater.GetSnapshot().Get<string>("web.host.protocol") ?? "http") == "https";

            await base.OnInitializedAsync();
        }
        catch (Exception ex)
        {
            // Translation can still be null here when the failure happened before it was loaded.
            ErrorMessage = ErrorMessageHelper.GetMessage(ex, Translation);
            // ReSharper disable once TemplateIsNotCompileTimeConstantProblem
            Logger.LogError(ex, ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Saves the protocol first, so the setting is already committed even if the certificate
    /// binding afterwards fails.
    /// </summary>
    private async Task OnOk()
    {
        ErrorMessage = string.Empty;
        IsLoading = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            // Unchecked writes null rather than http; the readers in this document treat a missing
            // value as http through their ?? fallbacks.
            var protocol = OnlyHttps ? "https" : null;
            using var updater = await SettingsFileUpdater.GetUpdaterAsync(CancellationToken.None);
            updater.Update("web.host.protocol", protocol);
            await updater.CommitAsync(CancellationToken.None);

            // Bind HTTPS through Windows HttpAPI.
            if (!string.IsNullOrEmpty(CertificateSerialNumber) && protocol != null)
            {
                var notHexDigits = new Regex("[^0-9a-fA-F]");
                // Single throws when no option, or more than one option, has the chosen serial
                // number, which lands in the catch below. Stripping non-hex characters turns a
                // thumbprint like AB CD 12 into ABCD12, the plain hex passed as certhash.
                var certificateHash = notHexDigits.Replace(Certificates?.Single(option => option.Certificate.SerialNumber == CertificateSerialNumber).Certificate.Thumbprint ?? string.Empty, string.Empty);
                // Keeps digits only: a stored value of 8,443 becomes 8443, and a missing key falls
                // back to 8080.
                var port = new Regex("[^0-9]").Replace(SettingsFileUpdater.GetSnapshot().Get<string>("web.host.portNumber") ?? "8080", string.Empty);
                const string serviceAppid = "{4780cfe6-2b27-4089-901f-e7762c8ea68f}";
                const string allAddresses = "0.0.0.0";
                // The delete runs before the add so that an earlier binding on the same ip:port is
                // replaced rather than left in place.
                var deleteCmd = $"netsh http delete sslcert ipport={allAddresses}:{port}";
                var bindCmd = $"netsh http add sslcert appid=\"{serviceAppid}\" " +
                              $"ipport={allAddresses}:{port} certhash={certificateHash}";
                var checkCmd = $"netsh http show sslcert ipport={allAddresses}:{port}";

                var certOutputBuilder = new StringBuilder();
                // Both calls block until their shell exits, and their results are not checked;
                // whether the binding took is decided only by the show step below.
                ExecuteCmdCommand(deleteCmd);
                ExecuteCmdCommand(bindCmd);

                // Unlike ExecuteCmdCommand, this process redirects standard output, which requires
                // UseShellExecute to be off, so the show output can be captured.
                var cmd = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        FileName = "cmd.exe",
                        UseShellExecute = false,
                        Verb = "runas",
                        Arguments = $" /K {checkCmd} & exit"
                    }
                };

                cmd.OutputDataReceived += (_, args) =>
                {
                    // A null Data marks the end of the output stream and is not appended.
                    if (args.Data == null)
                    {
                        return;
                    }

                    certOutputBuilder.AppendLine(args.Data);
                };
                cmd.Start();
                cmd.BeginOutputReadLine();
                // The binding counts only when the show output lists the chosen certificate's hash.
                await cmd.WaitForExitAsync(CancellationToken.None);
                // The hash match ignores letter case. A nonzero exit code or a missing hash
                // throws, with the captured output in the message.
                var bound = cmd.ExitCode == 0 && certOutputBuilder.ToString().Contains(certificateHash, StringComparison.OrdinalIgnoreCase);
                cmd.Dispose();
                if (!bound)
                    throw new InvalidOperationException($"The certificate could not be bound to port {port}. {certOutputBuilder.ToString().Trim()}");
            }

            // Reached only on success; IsLoading stays set while navigating away.
            NavigationManager.NavigateTo(Urls.Index(), forceLoad: false);
        }
        catch (Exception ex)
        {
            ErrorMessage = ErrorMessageHelper.GetMessage(ex, Translation);
            // ReSharper disable once TemplateIsNotCompileTimeConstantProblem
            Logger.LogError(ex, ex.Message);
            // Cleared only on failure, so the user can retry with the error shown.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Runs one command through cmd /K with a chained exit so the shell closes afterwards, and
    /// blocks the calling thread until it does. When a caller passes its own Process, that
    /// Process's StartInfo is used as is, and the command and working directory arguments are
    /// ignored.
    /// </summary>
    public static void ExecuteCmdCommand(string command, string workingDir = "", Process? process = null)
    {
        var cmd = process ?? new Process
        {
            StartInfo = new ProcessStartInfo
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = "cmd.exe",
                UseShellExecute = true,
                Verb = "runas",
                Arguments = " /K " + command + " & exit",
                WorkingDirectory = workingDir
            }
        };
        // Only a Process made here is disposed; one passed in stays the caller's.
        using var createdProcess = process == null ? cmd : null;
        cmd.Start();
        cmd.WaitForExit();
    }

    /// <summary>
    /// Drops the time part and formats each date with DateOnly's current-culture text, wrapped in
    /// parentheses.
    /// </summary>
    private static string FormatCertificateDates(DateTime notBefore, DateTime notAfter)
    {
        // ReSharper disable once UseStringInterpolation
        return $"({DateOnly.FromDateTime(notBefore)} - {DateOnly.FromDateTime(notAfter)})";
    }

    /// <summary>
    /// Wraps the page in SettingsLayout, handing it OnOk and two-way binding for IsLoading; the
    /// form itself is passed as the ChildContent fragment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SettingsLayout>(0);
        builder.AddComponentParameter(1, "Title", "HTTPS");
        builder.AddComponentParameter(2, "Description", Translation?.Mapper.GetValueOrDefault("setup.httpsDescription"));
        builder.AddComponentParameter(3, "OnOk", (Func<Task>)OnOk);
        builder.AddComponentParameter(4, "AllowOnEnter", false);
        builder.AddComponentParameter(5, "IsLoading", IsLoading);
        builder.AddComponentParameter(6, "IsLoadingChanged", EventCallback.Factory.Create<bool>(this, (bool value) => IsLoading = value));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can match elements between renders; the
    /// option loop reuses 35 to 39 for every certificate, as a loop in markup would.
    /// </summary>
    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "d-flex flex-column gap-24px");

        builder.OpenElement(10, "div");
        builder.OpenElement(11, "label");
        builder.OpenElement(12, "input");
        builder.AddAttribute(13, "type", "checkbox");
        // The checkbox binds both ways: checked shows OnlyHttps, onchange writes the new value
        // back, and SetUpdatesAttributeName names the attribute the event changes.
        builder.AddAttribute(14, "checked", BindConverter.FormatValue(OnlyHttps));
        builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => OnlyHttps = value, OnlyHttps));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n                ");
        builder.AddContent(17, Translation?.Mapper.GetValueOrDefault("setup.useOnlyHttpsCheckboxLabel"));
        builder.CloseElement();
        builder.AddMarkupContent(18, "\r\n            ");
        builder.OpenElement(19, "p");
        builder.AddAttribute(20, "class", "ps-32px radio-helper-text");
        builder.AddContent(21, Translation?.Mapper.GetValueOrDefault("setup.domainCertificateDescription"));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(22, "\r\n        ");
        builder.OpenElement(23, "label");
        builder.AddContent(24, Translation?.Mapper.GetValueOrDefault("setup.certificateSelectLabel"));
        builder.AddMarkupContent(25, ":\r\n            ");
        builder.OpenElement(26, "select");
        builder.AddAttribute(27, "value", BindConverter.FormatValue(CertificateSerialNumber));
        builder.AddAttribute(28, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => CertificateSerialNumber = value, CertificateSerialNumber));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(29, "option");
        // This placeholder has an empty value and is hidden and disabled, so it shows the prompt
        // until a real certificate is picked. While it stays selected, CertificateSerialNumber is
        // null or empty and OnOk skips the binding.
        builder.AddAttribute(30, "value");
        builder.AddAttribute(31, "disabled", "disabled");
        builder.AddAttribute(32, "selected", "selected");
        builder.AddAttribute(33, "hidden", "hidden");
        builder.AddContent(34, Translation?.Mapper.GetValueOrDefault("setup.chooseCertificate"));
        builder.CloseElement();
        foreach (var option in Certificates ?? Array.Empty<CertificateOption>())
        {
            builder.OpenElement(35, "option");
            // The serial number is the bound value, and OnOk looks the certificate back up by it.
            builder.AddAttribute(36, "value", option.Certificate.SerialNumber);
            builder.AddContent(37, option.Title);
            builder.AddContent(38, " ");
            builder.AddContent(39, FormatCertificateDates(option.Certificate.NotBefore, option.Certificate.NotAfter));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(40, "\r\n            ");
        builder.OpenElement(41, "p");
        builder.AddAttribute(42, "class", "input-helper-text");
        builder.AddContent(43, Translation?.Mapper.GetValueOrDefault("setup.certificateLocation"));
        builder.CloseElement();
        builder.CloseElement();

        // The error paragraph appears only while ErrorMessage is non-empty; OnOk clears it at the
        // start of each attempt.
        if (!string.IsNullOrEmpty(ErrorMessage))
        {
            builder.OpenElement(44, "p");
            builder.AddAttribute(45, "class", "input-error-message");
            builder.AddContent(46, ErrorMessage);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Page state read by the render tree; Certificates stays null until initialization loads it.
    /// </summary>
    public Translation? Translation;
    public bool OnlyHttps;
    public string? CertificateSerialNumber;
    public CertificateOption[] Certificates;
    public bool IsLoading;
    public string? ErrorMessage;
}
