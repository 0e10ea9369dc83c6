/*
 * Keeps the file-based tag combination list services in step with the source settings, at startup
 * and after each settings change. Start subscribes to change messages first, reads the current
 * settings once through a scoped TagCombinationListService, then applies them; each later message
 * reapplies the new settings. Stop awaits only the update scheduler.
 */
using Oblatix.CyveTor.Server.Web.ScopedTasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.TagCombinationLists;

public class TagCombinationListStartupService : IStartupService
{
    private readonly IScopedTaskRunner _scopedTaskRunner;
    private readonly TagCombinationListFileUpdateScheduler _updateScheduler;
    private readonly TagCombinationListFileWatcher _fileWatcher;
    private readonly IObservable<TagCombinationListSourceSettingsChanged> _tagCombinationListSourceSettingsChangedObservable;

    public TagCombinationListStartupService(
        IScopedTaskRunner scopedTaskRunner,
        TagCombinationListFileUpdateScheduler updateScheduler,
        TagCombinationListFileWatcher fileWatcher,
        IObservable<TagCombinationListSourceSettingsChanged> tagCombinationListSourceSettingsChangedObservable)
    {
        _scopedTaskRunner = scopedTaskRunner;
        _updateScheduler = updateScheduler;
        _fileWatcher = fileWatcher;
        _tagCombinationListSourceSettingsChangedObservable = tagCombinationListSourceSettingsChangedObservable;
    }

    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        // Null is treated by UpdateFileServices like a non-file source, pausing the file services.
        TagCombinationListSourceSettings? sourceSettings = null;

        // Start handling settings changes before updating file services.
        _tagCombinationListSourceSettingsChangedObservable.SafeSubscribe(OnTagCombinationListSourceSettingsChanged);

        // TagCombinationListService is registered per lifetime scope while this service is a
        // single instance, so it is reached through the scoped runner.
        _scopedTaskRunner.Execute<TagCombinationListService>(service =>
        {
            sourceSettings = service.GetSourceSettings();
        });

        // Update file based services with the current settings.
        UpdateFileServices(sourceSettings);
        
        return Task.FromResult(StartupServiceStartResult.Started);
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        await _updateScheduler.StopAsync().ConfigureAwait(false);
    }
    
    private void OnTagCombinationListSourceSettingsChanged(TagCombinationListSourceSettingsChanged settingsChanged)
    {
        UpdateFileServices(settingsChanged.NewSettings);
    }

    private void UpdateFileServices(TagCombinationListSourceSettings? settings)
    {
        // Both parts must match: a File source whose path is null takes the else branch, stopping
        // the watcher and pausing updates.
        if (settings is { SourceType: TagCombinationListSourceType.File, SourceFilePath: not null })
        {
            _fileWatcher.EnsureObservingFile(settings.SourceFilePath);
            // A zero delay asks for an update as soon as the scheduler can run one.
            _updateScheduler.Schedule(TimeSpan.Zero);
        }
        else
        {
            _fileWatcher.EnsureStopped();
            _updateScheduler.Pause();
        }
    }
}
