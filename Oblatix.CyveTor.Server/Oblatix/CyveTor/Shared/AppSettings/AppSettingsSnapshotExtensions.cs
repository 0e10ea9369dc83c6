namespace Oblatix.CyveTor.Shared.AppSettings;

public static class AppSettingsSnapshotExtensions
{
    /// <summary>
    /// The data folder ("dataDir"), by default "Data" beside the executable.
    /// </summary>
    public static string DataDir(this IGlobalAppSettingsSnapshot snapshot)
        => Paths.GetAbsolutePath(snapshot.Get<string>("dataDir") ?? "Data");

    /// <summary>
    /// The installed plug-ins' folder ("pluginsDir"), by default "Plugins" beside the executable.
    /// </summary>
    public static string PluginsDir(this IGlobalAppSettingsSnapshot snapshot)
        => Paths.GetAbsolutePath(snapshot.Get<string>("pluginsDir") ?? "Plugins");

    /// <summary>
    /// The display language ("general.language"), English by default.
    /// </summary>
    public static string GetDisplayLanguage(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<string>("general.language") ?? "en";

    public static void SetDisplayLanguage(this IGlobalAppSettingsUpdater updater, string language)
        => updater.Update("general.language", language);

    /// <summary>
    /// "general.firstDayOfWeek", Monday by default.
    /// </summary>
    public static DayOfWeek GetGeneralFirstDayOfWeek(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<DayOfWeek?>("general.firstDayOfWeek") ?? DayOfWeek.Monday;

    /// <summary>
    /// "environment.environmentId": the server's own environment, whose timelines are its tag
    /// timelines.
    /// </summary>
    public static string? GetEnvironmentEnvironmentId(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<string>("environment.environmentId");

    public static void SetEnvironmentEnvironmentId(this IGlobalAppSettingsUpdater updater, string environmentId)
        => updater.Update("environment.environmentId", environmentId);

    /// <summary>
    /// "web.authentication.type"; without it Windows users sign in on Windows and the server's own
    /// users elsewhere.
    /// </summary>
    public static string AuthenticationType(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<string>("web.authentication.type") ?? (OperatingSystem.IsWindows() ? "Windows" : "CyveTor");

    public static bool IsWindowsAuthentication(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.AuthenticationType() == "Windows";

    /// <summary>
    /// "multitenancy.enabled": each user a tenant of its own; off by default.
    /// </summary>
    public static bool MultitenancyEnabled(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<bool?>("multitenancy.enabled") ?? false;
}
