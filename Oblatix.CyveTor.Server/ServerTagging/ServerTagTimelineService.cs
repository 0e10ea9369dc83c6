/*
 * Finds or creates a user's tag timeline in the server's own environment, first creating the
 * environment id if the settings lack one. GetServerTagTimelineAsync holds one lock across both
 * the lookup and the save, so concurrent calls for one user end with a single timeline. The lock
 * is taken only inside GetServerTagTimelineAsync.
 */
using System.Runtime.InteropServices;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.DeviceInformation;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.ServerTagging;

/// <summary>
/// Each user's tag timeline of the server's own environment, where the web pages put tags; it is
/// made on first use, as is the server's environment.
/// </summary>
public class ServerTagTimelineService(ITimelineService timelineService, TimelineEnvironmentDatabase timelineEnvironmentDatabase, GlobalAppSettings appSettings)
{
    private readonly AsyncLock _lock = new();

    public async Task<Timeline?> GetServerTagTimelineAsync(int userId, CancellationToken cancellationToken)
    {
        using var _ = await _lock.LockAsync(cancellationToken).ConfigureAwait(false);
        var environmentId = await GetServerEnvironmentIdAsync(cancellationToken).ConfigureAwait(false);
        // Only timelines with the Tag schema match; the user's auto-tag timelines in the same
        // environment are ignored.
        var timeline = (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .FirstOrDefault(a => a.OwnerId == userId && a.EnvironmentId == environmentId && a.Schema?.Type.Name == ChangeLogSchemas.Tag.Type.Name);
        // The method always returns a timeline, found or new, despite its nullable type.
        if (timeline != null)
            return timeline;

        // The new timeline gets a 32-hex-digit GUID id and is saved before it is returned, so the
        // next call finds it.
        timeline = new Timeline(Guid.NewGuid().ToString("N"), userId) { EnvironmentId = environmentId, Schema = ChangeLogSchemas.Tag, UpdatedUtcTime = DateTime.UtcNow };
        await timelineService.SaveTimelineAsync(timeline, cancellationToken).ConfigureAwait(false);
        return timeline;
    }

    public async Task<string> GetServerEnvironmentIdAsync(CancellationToken cancellationToken)
    {
        // An id already in the settings is returned without touching storage.
        if (appSettings.GetSnapshot().GetEnvironmentEnvironmentId() is { } environmentId)
            return environmentId;

        environmentId = Guid.NewGuid().ToString("N");
        // The id is committed to the global settings before the environment record is saved, and
        // the updater is disposed after the commit.
        using (var updater = await appSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false))
        {
            updater.SetEnvironmentEnvironmentId(environmentId);
            await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
        // The environment record describes this machine by its name and OS description.
        await timelineEnvironmentDatabase.SaveAsync(new TimelineEnvironment(new DeviceInfo(environmentId, Environment.MachineName, RuntimeInformation.OSDescription), Environment.MachineName),
            cancellationToken).ConfigureAwait(false);
        return environmentId;
    }
}
