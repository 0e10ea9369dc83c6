/*
 * Builds and runs the setup web application, which uses Razor Pages, server-side Blazor and an
 * Autofac container. Start first derives the listen address, path base and settings file path from
 * whether a public URL was requested, then registers the setup services. In MSI upgrade mode it
 * runs only the upgrade step and returns. Otherwise it configures the request pipeline, asks
 * before stopping a running Windows service, starts the host, opens a browser and blocks until
 * shutdown.
 */
using System.Diagnostics;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.Host.WindowsService;
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling.Sqlite;
using Oblatix.CyveTor.Server.Setup.Pages;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Administrators;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AppSettings.ConfigurationSource;
using Oblatix.CyveTor.Shared.ConsoleWriting;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Startup;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.TimeProviders;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.Internal;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Setup;

public static class SetupHost
{
	/// <summary>
	/// Starts server setup.
	/// </summary>
	/// <param name="startupArguments">Command line arguments.</param>
	/// <param name="appSettings">CyraRel and user settings.</param>
	/// <returns>True if executed host startup; false if stopped without running host.</returns>
	public static bool Start(ServerStartupArguments startupArguments, GlobalAppSettings appSettings, FileLoggerWriter fileLoggerWriter)
	{
		// This supplies the configured port, which is used when no port argument is given.
		var webHostConfiguration = new WebHostConfiguration(appSettings.GetSnapshot());

		string host;
		string displayHost;
		string? pathBase;
		string desktopUrlFilePath;
		// In public mode the host binds to every interface through "+". It shows the machine name,
		// or localhost inside a container, and adds a random path base.
		if (startupArguments.PublicUrl)
		{
			host = "+";
			displayHost = Environment.GetEnvironmentVariable("DOTNET_RUNNING_IN_CONTAINER") == "true"
				? "localhost"
				: Environment.MachineName;
			// The "N" format yields 32 hex digits without hyphens, so the prefix differs on every
			// run.
			pathBase = $"/{Guid.NewGuid():N}";
			desktopUrlFilePath = Path.Combine(appSettings.GetSnapshot().DataDir(), "CyraRelSettings.json");
		}
		else
		{
			host = displayHost = "localhost";
			pathBase = null;
			desktopUrlFilePath = Paths.GetAbsolutePath("CyraRelSettings.json");
		}

		var port = startupArguments.Port ?? webHostConfiguration.PortNumber.ToString();

		var url = "http://" + host + ":" + port;
		var displayUrl = $"http://{displayHost}:{port}{pathBase}";

		// The working directory is set to the executable's folder before the builder is created.
		// This makes the default content root and the relative WebRootPath resolve beside the
		// program.
		Environment.CurrentDirectory = Path.GetDirectoryName(MainAssembly.Current.Location)!;
		var builder = WebApplication.CreateBuilder(new WebApplicationOptions
		{
			Args = startupArguments.CommandLineArguments,
			WebRootPath = "SetupFiles/" + SystemInfo.Current.ApplicationVersionString + "/wwwroot"
		});
		ServerConsole.PrintHeader();
		Console.WriteLine("CyveTor Server " + SystemInfo.Current.ApplicationVersionString + " setup started.");

		// This one Subject is registered as both observable and observer, so components that
		// publish loading changes and components that subscribe to them share the same instance.
		var loadingContextChangedSource = new Subject<LoadingContextChanged>();

		builder.Services.AddSettingsTimeProvider();
		builder.Services.AddSingleton<IObservable<LoadingContextChanged>>(loadingContextChangedSource);
		builder.Services.AddSingleton<IObserver<LoadingContextChanged>>(loadingContextChangedSource);
		builder.Host.UseServiceProviderFactory(new CyveTorServiceProviderFactory());
		builder.Host.ConfigureContainer<ContainerBuilder>(
			cb => AutofacConfiguratorFactory.Create(appSettings, startupArguments).ConfigureBuilder(cb, null));
		builder.WebHost.UseUrls(url);
		// Serves the framework's scripts (_framework/blazor.server.js) beside the wizard's web root.
		builder.WebHost.UseStaticWebAssets();
		// Inserting the source at index 0 gives it the lowest precedence, because later
		// configuration sources override earlier ones.
		builder.Configuration.Sources.Insert(0, new GlobalAppSettingsConfigurationSource(appSettings));
		builder.Logging.AddFileLogger(fileLoggerWriter);

		builder.Services.AddRazorPages(a => a.RootDirectory = "/Setup/Pages");
		builder.Services.AddServerSideBlazor();
		builder.Services.AddScoped<DatabaseSetupState>();
		builder.Services.AddSingleton(appSettings);
		builder.Services.AddSingleton<DatabaseServiceProviderFactory>();
		builder.Services.AddSingleton<ApplicationLifetime>();
		builder.Services.AddSingleton<DocumentDatabaseConfigurator>();
		builder.Services.AddScoped<SetupAdministrationService>();
		builder.Services.AddSingleton<MsiUpgradeService>();
		// The updater targets the settings file path chosen above, and MsiUpgradeService reads and
		// writes the settings through it.
		builder.Services.AddSingleton(new SettingsFileUpdater(desktopUrlFilePath, true));
		builder.Services.AddSingleton<DatabaseConnectionHandler>();
		builder.Services.AddSingleton<DatabaseStateReader>();
		builder.Services.AddSingleton<SqliteDatabaseConnectionHandler>();
		builder.Services.AddSingleton<SetupDatabaseServiceProviderInitializer>();
		// Both interfaces forward to the single initializer singleton rather than creating
		// separate instances.
		builder.Services.AddSingleton<ISetupDatabaseServiceProvider>(a => a.GetService<SetupDatabaseServiceProviderInitializer>()!);
		builder.Services.AddSingleton<ISetupDatabaseServiceProviderInitializer>(a => a.GetService<SetupDatabaseServiceProviderInitializer>()!);
		builder.Services.AddConfigSummaries();
		var app = builder.Build();
		StartupHandler.OnServicesConfigured(app.Services);

		if (startupArguments.PublicUrl)
		{
			// UsePathBase has to run before routing so that requests under the random prefix have
			// it stripped from the request path before endpoints are matched.
			app.UsePathBase(pathBase);
			app.UseMiddleware<SetupMiddleware>(pathBase);
		}

		ServerConsole.PrintFooter();

		// Upgrade mode runs the upgrade synchronously and returns before any pipeline setup,
		// browser launch or listening.
		if (startupArguments.MsiUpgrade)
		{
			var upgradeService = app.Services.GetRequiredService<MsiUpgradeService>();
			upgradeService.ExecuteAsync().Wait();
			return true;
		}

		var logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(SetupHost).FullName!);

		if (!app.Environment.IsDevelopment())
		{
			app.UseExceptionHandler("/Error");
		}

		app.UseStaticFiles();

		app.UseRouting();

		app.MapBlazorHub();
		app.MapFallbackToPage("/_Host");

		// The browser opens only after the host reports that it has started. A failure here is
		// only logged, because the URL is also printed to the console.
		app.Lifetime.ApplicationStarted.Register(() =>
		{
			try
			{
				OpenUrlInBrowser(displayUrl);
			}
			catch (Exception ex)
			{
				logger.LogInformation($"Url '{displayUrl}' could not be opened. {ex.GetType().Name}: {ex.Message}");
			}
		});

		try
		{
			if (OperatingSystem.IsWindows()
			    && WindowsServiceHelper.IsInstalled()
			    && WindowsServiceHelper.IsRunning())
			{
				Console.Write("CyveTor Server will be stopped in order to start setup. Do you wish to continue? (y/n):");
				ConsoleKeyInfo line;
				// Keys are read without echo, and the loop ignores every key except Y and N.
				do
				{
					line = Console.ReadKey(true);
					if (line.Key == ConsoleKey.Y)
					{
						Console.WriteLine(line.KeyChar);
						WindowsServiceHelper.Stop();
						break;
					}
				} while (line.Key != ConsoleKey.N);

				// This branch is reached only when N was pressed; setup then exits without
				// starting the host.
				if (line.Key != ConsoleKey.Y)
				{
					Console.WriteLine(line.KeyChar);
					return false;
				}
			}

			app.Start();
			Console.WriteLine("Listening on: " + displayUrl);

			Console.WriteLine("Press Ctrl+C to stop.");
			// The call blocks until the host shuts down, for example on Ctrl+C.
			app.WaitForShutdown();

			return true;
		}
		catch (Exception ex)
		{
			ConsoleWriter.Info(ex.ToString());
			ConsoleWriter.Error("Could not start server setup. Please stop CyveTor server if it is running.");

			// On Windows the error stays on screen until a key is pressed, after which Start
			// returns false.
			if (OperatingSystem.IsWindows())
			{
				Console.WriteLine();
				Console.WriteLine("Press any key to exit...");
				Console.ReadKey();
			}

			return false;
		}
	}

	internal static void OpenUrlInBrowser(string url)
	{
		if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
		{
			url = url.Replace("&", "^&");
			Process.Start(
				new ProcessStartInfo("cmd", $"/c start {url}") { CreateNoWindow = true });
		}
		else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
		{
			// Linux uses xdg-open and macOS uses open; on any other platform no browser is
			// launched.
			Process.Start("xdg-open", url);
		}
		else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
		{
			Process.Start("open", url);
		}
	}
}
