using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Screenshots;

/// <summary>
/// The screenshot files, a folder per user under "screenshots.dir" (by default Screenshots in the
/// data folder).
/// </summary>
public class ScreenshotsDiagnosticsService(GlobalAppSettings appSettings)
{
    public Task DeleteScreenshotsForUserAsync(string userId, CancellationToken cancellationToken)
    {
        var snapshot = appSettings.GetSnapshot();
        var userFolder = Path.Combine(snapshot.Get<string>("screenshots.dir") ?? Path.Combine(snapshot.DataDir(), "Screenshots"), userId);
        if (Directory.Exists(userFolder)) Directory.Delete(userFolder, true);
        return Task.CompletedTask;
    }
}
