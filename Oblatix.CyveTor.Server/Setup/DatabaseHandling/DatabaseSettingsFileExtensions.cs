/*
 * Writes the provider and both connection strings, either into in-memory dynamic settings or, with
 * a single commit, into the settings file.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Setup.DatabaseHandling;

public static class DatabaseSettingsFileExtensions
{
    /// <summary>
    /// SetDatabase relies on this order: provider, then core connection string, then reports
    /// connection string.
    /// </summary>
    private static readonly string[] Keys = ["database.provider", "database.connectionString", "reporting.database.connectionString"];

    public static DynamicSettings SetDatabase(this DynamicSettings settings, string provider, string coreConnectionString, string reportsConnectionString)
        => settings.Update(Keys[0], provider).Update(Keys[1], coreConnectionString).Update(Keys[2], reportsConnectionString);

    /// <summary>
    /// Writes the database keys of <paramref name="databaseSettings"/> to the settings file; a
    /// missing one is removed.
    /// </summary>
    public static async Task SetDatabaseAsync(this SettingsFileUpdater settingsFileUpdater, DynamicSettings databaseSettings, CancellationToken cancellationToken)
    {
        using var updater = await settingsFileUpdater.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);
        // Each key is written even when it is absent, so settings that name only a provider clear
        // both connection strings from the file.
        foreach (var key in Keys)
            updater.Update(key, databaseSettings.Get<string>(key), UpdateOptions.RemoveIfNull);
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
    }
}
