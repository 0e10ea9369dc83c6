using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Server.Plugins.Scoro.Settings;

public static class ScoroSettingsExtensions
{
    /// <summary>
    /// "plugins.scoro.configuration", its API key stored encrypted; none until configured.
    /// </summary>
    public static Configuration? GetScoroConfiguration(this IGlobalAppSettingsSnapshot snapshot, IPluginSecretProtector secretProtector)
        => snapshot.Get<Configuration>("plugins.scoro.configuration") is { } configuration ? configuration with { ApiKey = secretProtector.Decrypt(configuration.ApiKey) } : null;

    public static void SetScoroConfiguration(this IGlobalAppSettingsUpdater updater, Configuration configuration, IPluginSecretProtector secretProtector)
        => updater.Update("plugins.scoro.configuration", configuration with { ApiKey = secretProtector.Encrypt(configuration.ApiKey) });

    /// <summary>
    /// "plugins.scoro.settings"; none until saved.
    /// </summary>
    public static ScoroSettings? GetScoroSettings(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<ScoroSettings>("plugins.scoro.settings");

    public static void SetScoroSettings(this IGlobalAppSettingsUpdater updater, ScoroSettings settings)
        => updater.Update("plugins.scoro.settings", settings);

    /// <summary>
    /// "plugins.scoro.syncStartDate", the first day synced: the day of the first configuration.
    /// </summary>
    public static DateOnly? GetScoroSyncStartDate(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<DateOnly?>("plugins.scoro.syncStartDate");

    public static void SetScoroSyncStartDate(this IGlobalAppSettingsUpdater updater, DateOnly date)
        => updater.Update("plugins.scoro.syncStartDate", date);

    /// <summary>
    /// "plugins.scoro.user" in a user's layer: the Scoro user the user signed in as.
    /// </summary>
    public static ScoroUser? GetScoroUser(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<ScoroUser>("plugins.scoro.user");

    public static void SetScoroUser(this IGlobalAppSettingsUpdater updater, ScoroUser? user)
        => updater.Update("plugins.scoro.user", user, UpdateOptions.RemoveIfNull);

    /// <summary>
    /// "plugins.scoro.serviceUrl", Scoro's address in place of https://{subDomain}.scoro.com
    /// ({0} stands for the subdomain).
    /// </summary>
    public static string? GetScoroServiceUrl(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<string>("plugins.scoro.serviceUrl");
}
