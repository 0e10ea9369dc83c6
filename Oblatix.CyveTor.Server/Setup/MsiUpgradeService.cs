/*
 * After an installer upgrade, this code checks whether the settings select MsSql and, if so, tries
 * to open each configured SQL connection string. Any string whose probe fails with one particular
 * SqlException error code gets TrustServerCertificate=True appended. All such changes are then
 * written back through the settings file updater in a single commit. Errors during patching are
 * logged and swallowed, so the step that starts the installed Windows service still runs
 * afterwards.
 */
using System.Runtime.InteropServices;
using Oblatix.CyveTor.Server.Host.WindowsService;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AppSettings.ConfigurationSource;
using Oblatix.CyveTor.Shared.Databases.Sql;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;
using Oblatix.CyveTor.Shared.Helpers;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Setup;

public class MsiUpgradeService(
	DatabaseServiceProviderFactory databaseServiceProviderFactory,
	SettingsFileUpdater fileUpdater,
	ILogger<MsiUpgradeService> logger)
{
	private readonly DatabaseServiceProviderFactory _databaseServiceProviderFactory = databaseServiceProviderFactory;
	private readonly SettingsFileUpdater _fileUpdater = fileUpdater;
	private readonly ILogger<MsiUpgradeService> _logger = logger;

	/// <summary>
	/// Patching failures, including cancellation, are caught and logged rather than rethrown, so
	/// the Windows service start below follows in every case.
	/// </summary>
	public async Task ExecuteAsync(CancellationToken cancellationToken = default)
	{
		try
		{
			await PatchMsSqlConnectionStringsIfNeededAsync(cancellationToken).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error patching MsSql connection strings'");
		}

		StartWindowsServiceIfInstalled();
	}

	private async Task PatchMsSqlConnectionStringsIfNeededAsync(CancellationToken cancellationToken)
	{
		// Both connection strings are read from this one snapshot, and a file updater is obtained
		// only when at least one string needs changing.
		var snapshot = _fileUpdater.GetSnapshot();

		if (snapshot.Get<string>("database.provider") != "MsSql")
			return;

		var databaseServiceProvider = _databaseServiceProviderFactory.Create("MsSql");

		// The local function below fills this list, so every change is written together in the
		// single commit that follows.
		var updates = new List<(string settingsPath, string connectionString)>();
		await CheckConnectionStringAsync("database.connectionString").ConfigureAwait(false);
		await CheckConnectionStringAsync("reporting.database.connectionString").ConfigureAwait(false);

		if (updates.Any())
		{
			var updater = await _fileUpdater.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);
			foreach (var (setting, connectionStringValue) in updates)
			{
				updater.Update(setting, connectionStringValue);
			}

			await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
		}

		return;

		async Task CheckConnectionStringAsync(string settingsPath)
		{
			var connectionString = snapshot.Get<string>(settingsPath);
			// A missing setting is skipped. Any existing mention of TrustServerCertificate,
			// whether True or False and in any letter case, also skips the probe, so a string
			// already patched is never patched again.
			if (connectionString == null || connectionString.Contains("TrustServerCertificate", StringComparison.OrdinalIgnoreCase))
				return;

			var connectionInfo = new SqlConnectionInfo(null, "MsSql", connectionString, null, new SqlConnectionPoolInfo("master"));

			try
			{
				await databaseServiceProvider
					.GetRequiredService<ISqlDatabaseProvider>()
					.GetDatabase(connectionInfo)
					.OpenConnectionAsync()
					.ConfigureAwait(false);
			}
			catch (SqlException e) when (e.ErrorCode == -2146232060)
			{
				// Trailing semicolons and spaces are trimmed first to avoid an empty segment. For
				// example, "Server=db;Database=x; " becomes "Server=db;Database=x;
				// TrustServerCertificate=True;".
				updates.Add((settingsPath, connectionString.TrimEnd(';', ' ') + "; TrustServerCertificate=True;"));
				_logger.LogInformation("MsSql connection string '{settingsPath}' patched", settingsPath);
			}
			catch (Exception ex)
			{
				// Any other failure leaves this string unchanged and is only logged, and the
				// remaining setting is still checked.
				_logger.LogError(ex, "Error patching MsSql connection string '{settingsPath}'", settingsPath);
			}
		}
	}

	private static void StartWindowsServiceIfInstalled()
	{
		// The service is started only on Windows, only if it is installed, and only if it is not
		// already running.
		if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && WindowsServiceHelper.IsInstalled() && !WindowsServiceHelper.IsRunning())
		{
			WindowsServiceHelper.Start();
		}
	}
}
