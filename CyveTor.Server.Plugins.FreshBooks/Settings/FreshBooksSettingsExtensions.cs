/*
 * Reads and writes the "freshBooks" plugin settings group through extension methods on the
 * settings snapshot and updater. Secrets are encrypted on the way in and decrypted on the way out,
 * so stored groups hold only encrypted client secrets and refresh tokens while callers see plain
 * values. A missing group reads as an empty one, so each getter then returns null or its default.
 */
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace CyveTor.Server.Plugins.FreshBooks.Settings;

public static class FreshBooksSettingsExtensions
{
    /// <summary>
    /// The key of this group among the plugin settings.
    /// </summary>
    public const string GroupName = "freshBooks";
    public const string DefaultApiUrl = "https://api.freshbooks.com";

    /// <summary>
    /// "plugins.freshBooks.ApiUrl": the FreshBooks API's address; FreshBooks' own by default.
    /// </summary>
    public static string GetFreshBooksApiUrl(this IGlobalAppSettingsSnapshot snapshot)
        => GetGroup(snapshot).ApiUrl ?? DefaultApiUrl;

    /// <summary>
    /// "plugins.freshBooks.Configuration", the client secret decrypted; null until configured.
    /// </summary>
    public static Configuration? GetFreshBooksConfiguration(this IGlobalAppSettingsSnapshot snapshot, IPluginSecretProtector secretProtector)
        => GetGroup(snapshot).Configuration is { } configuration ? configuration with { ClientSecret = secretProtector.Decrypt(configuration.ClientSecret) } : null;

    /// <summary>
    /// "plugins.freshBooks.AdminUser", the refresh token decrypted; null until connected.
    /// </summary>
    public static AdminUser? GetFreshBooksAdminUser(this IGlobalAppSettingsSnapshot snapshot, IPluginSecretProtector secretProtector)
        => GetGroup(snapshot).AdminUser is { } adminUser ? adminUser with { RefreshToken = secretProtector.Decrypt(adminUser.RefreshToken) } : null;

    /// <summary>
    /// "plugins.freshBooks.Settings"; null until saved.
    /// </summary>
    public static FreshBooksSettings? GetFreshBooksSettings(this IGlobalAppSettingsSnapshot snapshot) => GetGroup(snapshot).Settings;

    /// <summary>
    /// Only ClientSecret is encrypted. The stored value is a new record, and the caller's
    /// configuration is left unchanged.
    /// </summary>
    public static void SetFreshBooksConfiguration(this IGlobalAppSettingsUpdater updater, Configuration configuration, IPluginSecretProtector secretProtector)
        => SetGroup(updater, a => a with { Configuration = configuration with { ClientSecret = secretProtector.Encrypt(configuration.ClientSecret) } });

    /// <summary>
    /// Encrypts only the refresh token, which GetFreshBooksAdminUser decrypts again.
    /// </summary>
    public static void SetFreshBooksAdminUser(this IGlobalAppSettingsUpdater updater, AdminUser adminUser, IPluginSecretProtector secretProtector)
        => SetGroup(updater, a => a with { AdminUser = adminUser with { RefreshToken = secretProtector.Encrypt(adminUser.RefreshToken) } });

    /// <summary>
    /// Settings hold no secrets and are stored unencrypted.
    /// </summary>
    public static void SetFreshBooksSettings(this IGlobalAppSettingsUpdater updater, FreshBooksSettings settings)
        => SetGroup(updater, a => a with { Settings = settings });

    /// <summary>
    /// The updater of the tenant's settings with multitenancy, else of the global ones.
    /// </summary>
    public static Task<IGlobalAppSettingsUpdater> GetFreshBooksUpdaterAsync(this GlobalAppSettings appSettings, IMultitenancySettings multitenancySettings,
        CancellationToken cancellationToken)
        => multitenancySettings.Enabled ? appSettings.GetUpdaterAsync(cancellationToken) : appSettings.GetUpdaterForGlobalScopeAsync(cancellationToken);

    /// <summary>
    /// An absent group becomes a new empty one, which makes every getter return null or the default
    /// API URL.
    /// </summary>
    private static FreshBooksSettingsGroup GetGroup(IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Plugins.Get<FreshBooksSettingsGroup>(GroupName) ?? new FreshBooksSettingsGroup();

    /// <summary>
    /// Reads the group from the updater's current state and writes back a modified copy, so fields
    /// the change does not touch keep their values. Callers then call CommitAsync.
    /// </summary>
    private static void SetGroup(IGlobalAppSettingsUpdater updater, Func<FreshBooksSettingsGroup, FreshBooksSettingsGroup> change)
        => updater.Current.Plugins.Set(GroupName, change(GetGroup(updater.Current)));
}
