/*
 * Reads and writes the plug-in's "jira" settings group in a settings snapshot or updater. The
 * client secret and refresh tokens are stored encrypted and decrypted on every read, so callers
 * work with plain values while the settings hold ciphertext. Setters create the group on first
 * write, and changes last only once the caller commits the updater.
 */
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Server.Plugins.Jira.Settings;

public static class SettingsExtensions
{
    private const string GroupName = "jira";

    /// <summary>
    /// Null when the scope has no Jira group yet.
    /// </summary>
    private static SettingsGroup? Group(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Plugins.Get<SettingsGroup>(GroupName);

    private static SettingsGroup GetOrSetGroup(IGlobalAppSettingsUpdater updater)
        => updater.Current.Group() ?? updater.Current.Plugins.Set(GroupName, new SettingsGroup())!;

    /// <summary>
    /// The record is copied with with, so the stored configuration keeps its encrypted secret.
    /// </summary>
    public static Configuration? GetJiraConfiguration(this IGlobalAppSettingsSnapshot snapshot, IPluginSecretProtector secretProtector)
        => snapshot.Group()?.Configuration is { } c ? c with { ClientSecret = secretProtector.Decrypt(c.ClientSecret) } : null;

    public static AdminUser? GetJiraAdminUser(this IGlobalAppSettingsSnapshot snapshot, IPluginSecretProtector secretProtector)
        => snapshot.Group()?.AdminUser is { } a ? a with { RefreshToken = secretProtector.Decrypt(a.RefreshToken) } : null;

    public static JiraUserDocument? GetJiraUser(this IGlobalAppSettingsSnapshot snapshot, IPluginSecretProtector secretProtector)
        => snapshot.Group()?.User is { } u ? u with { RefreshToken = u.RefreshToken is null ? null : secretProtector.Decrypt(u.RefreshToken) } : null;

    public static JiraSettings? GetJiraSettings(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Group()?.Settings;

    public static DateOnly? GetJiraSyncStartDate(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Group()?.SyncStartDate;

    /// <summary>"jira.cloudApiUrl", Jira Cloud's API address in place of the code's own.</summary>
    public static string GetJiraCloudApiUrl(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<string>("jira.cloudApiUrl") ?? "https://api.atlassian.com";

    /// <summary>"jira.cloudAuthUrl", Jira Cloud's OAuth address in place of the code's own.</summary>
    public static string GetJiraCloudAuthUrl(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<string>("jira.cloudAuthUrl") ?? "https://auth.atlassian.com";

    public static void SetJiraConfiguration(this IGlobalAppSettingsUpdater updater, Configuration configuration, IPluginSecretProtector secretProtector)
        => GetOrSetGroup(updater).Configuration = configuration with { ClientSecret = secretProtector.Encrypt(configuration.ClientSecret) };

    public static void SetJiraAdminUser(this IGlobalAppSettingsUpdater updater, AdminUser adminUser, IPluginSecretProtector secretProtector)
        => GetOrSetGroup(updater).AdminUser = adminUser with { RefreshToken = secretProtector.Encrypt(adminUser.RefreshToken) };

    public static void SetJiraUser(this IGlobalAppSettingsUpdater updater, JiraUserDocument user, IPluginSecretProtector secretProtector)
        => GetOrSetGroup(updater).User = user with { RefreshToken = user.RefreshToken is null ? null : secretProtector.Encrypt(user.RefreshToken) };

    public static void SetJiraSettings(this IGlobalAppSettingsUpdater updater, JiraSettings settings) => GetOrSetGroup(updater).Settings = settings;

    public static void SetJiraSyncStartDate(this IGlobalAppSettingsUpdater updater, DateOnly? date) => GetOrSetGroup(updater).SyncStartDate = date;

    /// <summary>
    /// Removes the scope's whole group: configuration, administrator, user and settings.
    /// </summary>
    public static void DeleteJira(this IGlobalAppSettingsUpdater updater) => updater.Current.Plugins.Set<SettingsGroup>(GroupName, null);
}
