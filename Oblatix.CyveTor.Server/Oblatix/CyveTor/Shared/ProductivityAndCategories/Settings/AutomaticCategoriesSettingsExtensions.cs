using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;

public static class AutomaticCategoriesSettingsExtensions
{
    /// <summary>
    /// "automaticCategoryAssignment.enabled": whether categories are assigned automatically (per
    /// tenant with multitenancy); off by default.
    /// </summary>
    public static bool GetAutomaticCategoriesEnabled(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<bool?>("automaticCategoryAssignment.enabled") ?? false;

    /// <summary>
    /// "automaticCategoryAssignment.serviceUrl", the categorisation service's base address; none by
    /// default, as the code names none.
    /// </summary>
    public static string? GetAutomaticCategoriesServiceUrl(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<string>("automaticCategoryAssignment.serviceUrl");
}
