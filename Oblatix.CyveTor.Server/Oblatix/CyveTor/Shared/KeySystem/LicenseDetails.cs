/*
 * Records for license data and its setting string, which is either "none" or company and surname
 * joined by a tab; ToSettingString and FromString convert between the two forms.
 */
using System;

namespace Oblatix.CyveTor.Shared.KeySystem;

internal record LicenseDetails(bool HasLicense, DateOnly? ValidUntil, int? MaxUsers, string ClientName);

internal record LicenseValue(LicenseValueType Type, string Company, string Surname)
{
	/// <summary>
	/// Trimming on construction drops padding around either part, including spaces next to the tab.
	/// </summary>
	public string Company { get; } = Company?.Trim();
	public string Surname { get; } = Surname?.Trim();
	public static readonly LicenseValue NoneLicense = new(LicenseValueType.None, null, null);

	public static LicenseValue Create(string company, string surname)
	{
		return new(LicenseValueType.License, company, surname);
	}

	public string ToSettingString()
	{
		if (Type == LicenseValueType.None)
		{
			return "none";
		}

		if (Type == LicenseValueType.License && !string.IsNullOrEmpty(Company) && !string.IsNullOrEmpty(Surname))
		{
			return Company + "\t" + Surname;
		}

		// A License value with an empty company or surname, such as one parsed from a leading tab,
		// writes an empty setting.
		return string.Empty;
	}

	public static LicenseValue? FromString(string value)
	{
		if (string.IsNullOrWhiteSpace(value))
		{
			return null;
		}

		if (value == "none")
		{
			return new(LicenseValueType.None, null, null);
		}

		// The format is company, tab, surname; a value without a tab ("trial", "standard") is no
		// key pair.
		var split = value.Split('\t');
		// Parts after a second tab are ignored.
		return split.Length < 2 ? null : Create(split[0], split[1]);
	}
}
