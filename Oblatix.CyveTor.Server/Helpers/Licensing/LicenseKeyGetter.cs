/*
 * Builds the license key from the global client settings: the stored string is parsed, "none" maps
 * to the shared none key, and a company/surname pair is decrypted into license details.
 */
using System;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.KeySystem;

namespace Oblatix.CyveTor.Server.Helpers.Licensing;

internal class LicenseKeyGetter(GlobalAppSettings globalAppSettings, ISimpleKeySystemCipher simpleKeySystemCipher)
{
	public LicenseKey GetLicenseKey()
	{
		var globalSettings = globalAppSettings
			.GetSnapshotForGlobalScope()
			.GetClientSettings()
			.DeserializeGlobal();
		var licensing = globalSettings?.Licensing;
		// A null settings object, licensing section or license string reaches FromString as null,
		// which returns null, so each ends as a null key.
		var licenseValue = LicenseValue.FromString(licensing?.License);
		if (licenseValue == null)
		{
			return null;
		}

		if (licenseValue.Type == LicenseValueType.None)
		{
			return LicenseKey.NoneLicense;
		}

		var licenseDetails = simpleKeySystemCipher.Decrypt(licenseValue.Company, licenseValue.Surname);
		if (licenseDetails == null)
		{
			return null;
		}

		return new LicenseKey(licenseValue, licenseDetails);
	}
}
