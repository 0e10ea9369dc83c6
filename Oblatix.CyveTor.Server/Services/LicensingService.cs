using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Services;

/// <summary>
/// The licence of the licence page: checks a name and key, stores a checked key or trial, and
/// reads it back checked again.
/// </summary>
internal class LicensingService(GlobalAppSettings globalAppSettings) : ILicenseDataProvider, ILicenseReader, ILicenseWriter
{
	/// <summary>
	/// A key is read with the vendor's key parameters (<see cref="ProtectedKeySettings"/>). Their
	/// constants are hidden and throw, so no key is read and every key is invalid.
	/// </summary>
	public KeyData? GetLicenseKeyData(string? licenseName, string? licenseKey)
	{
		if (string.IsNullOrEmpty(licenseName) || string.IsNullOrEmpty(licenseKey))
			return null;

		try
		{
			return ReadKeyData(new ProtectedKeySettings(), licenseName, licenseKey);
		}
		catch (NotSupportedException)
		{
			return null;
		}
	}

	public StoredLicense? ReadLicense()
	{
		var license = globalAppSettings.GetSnapshotForGlobalScope().GetLicense();
		if (license?.Type == BitwaveLicenseType.Trial)
			return new StoredLicense(license, new KeyData(false, null, null, null));

		var keyData = license == null ? null : GetLicenseKeyData(license.Name, license.Key);
		return keyData == null ? null : new StoredLicense(license!, keyData);
	}

	/// <summary>
	/// A key is stored only when it checks; trial is stored as it is.
	/// </summary>
	public async Task WriteLicenseAsync(BitwaveLicense license, CancellationToken cancellationToken)
	{
		if (license.Type == BitwaveLicenseType.License && GetLicenseKeyData(license.Name, license.Key) == null)
			throw new OperationValidationException("Invalid");

		using var updater = await globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);
		updater.SetLicense(license);
		await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// The layout of a decoded key (quantity, upgrade date) is the vendor's and not in the code.
	/// </summary>
	private static KeyData ReadKeyData(ProtectedKeySettings keyParameters, string licenseName, string licenseKey)
		=> throw new NotSupportedException("The licence key layout is not in the code.");
}
