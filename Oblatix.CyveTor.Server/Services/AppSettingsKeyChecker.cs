using Oblatix.CyveTor.Shared.KeySystem;

namespace Oblatix.CyveTor.Server.Services;

/// <summary>
/// Checks a key of the client settings' licence data, "company", tab, "surname".
/// </summary>
internal class AppSettingsKeyChecker(ISimpleKeySystemCipher simpleKeySystemCipher)
{
	/// <summary>
	/// What the key grants, or null when it is no key pair or does not decrypt. The cipher has no
	/// key, so no key decrypts.
	/// </summary>
	public LicenseDetails? GetLicenseData(string license)
	{
		var licenseValue = LicenseValue.FromString(license);
		if (licenseValue?.Type != LicenseValueType.License)
			return null;

		try
		{
			return simpleKeySystemCipher.Decrypt(licenseValue.Company, licenseValue.Surname);
		}
		catch (NotSupportedException)
		{
			return null;
		}
	}
}
