namespace Oblatix.CyveTor.Shared.AppSettings;

public static class AppSettingsSnapshotExtensions
{
    /// <summary>
    /// The data folder ("dataDir"), by default "Data" beside the executable.
    /// </summary>
    public static string DataDir(this IGlobalAppSettingsSnapshot snapshot)
        => Paths.GetAbsolutePath(snapshot.Get<string>("dataDir") ?? "Data");
}
