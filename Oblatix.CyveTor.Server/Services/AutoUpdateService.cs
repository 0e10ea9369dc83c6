/*
 * Stores a license in the global client settings. For an Add action, the key must first yield
 * license data from AppSettingsKeyChecker, otherwise an OperationValidationException is thrown;
 * other actions skip that check. The transformed license replaces the "Licensing" entry of the
 * global dynamic settings and is persisted by committing the global-scope updater.
 */
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Services;

internal class AutoUpdateService(GlobalAppSettings globalAppSettings, AppSettingsKeyChecker appSettingsKeyChecker)
{
	public async Task SaveLicenseToDatabaseAsync(LicenseAddDto license, CancellationToken cancellationToken = default)
	{
		if (license.Action == LicenseAction.Add)
		{
			var licenseFile = appSettingsKeyChecker.GetLicenseData(license.License);
			if (licenseFile == null)
				throw new OperationValidationException("Not valid license key.");
		}
		
		var clientSettingsLicensingDto = new ClientSettingsLicensingDto
		{
			License = license.Transform()
		};

		using var updater = await globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);

		var clientSettings = updater.GetClientSettings();
		// The record "with" expression copies the client settings, replacing only Global. The
		// change takes effect only once CommitAsync below runs, before the updater is disposed.
		updater.SetClientSettings(clientSettings with
		{
			Global = new DynamicSettings(clientSettings.Global).Update("Licensing", clientSettingsLicensingDto).Serialize()
		});

		await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
	}
}
