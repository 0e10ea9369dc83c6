/*
 * Keeps at most one FileSystemWatcher on the tag combination list file and asks the update
 * scheduler for a load one second after the file is changed, created or renamed.
 * EnsureObservingFile swaps the watcher only when the path differs, EnsureStopped disposes it, and
 * both run under one lock.
 */
namespace Oblatix.CyveTor.Server.TagCombinationLists;

/// <summary>
/// Watches the tag combination list file and schedules its load a second after it changes.
/// </summary>
public class TagCombinationListFileWatcher(TagCombinationListFileUpdateScheduler updateScheduler)
{
    private readonly object _sync = new();
    private FileSystemWatcher? _watcher;

    public void EnsureObservingFile(string path)
    {
        // The full path lets relative and absolute forms of one file compare equal; the comparison
        // is ordinal, so a path that differs only in case still replaces the watcher.
        path = Path.GetFullPath(path);
        lock (_sync)
        {
            if (_watcher != null && Path.Combine(_watcher.Path, _watcher.Filter) == path)
                return;
            // The old watcher is disposed before the new one is created, so events from the
            // previous file stop.
            _watcher?.Dispose();
            _watcher = new FileSystemWatcher(Path.GetDirectoryName(path)!, Path.GetFileName(path));
            _watcher.Changed += OnChanged;
            _watcher.Created += OnChanged;
            _watcher.Renamed += OnChanged;
            _watcher.EnableRaisingEvents = true;
        }
    }

    public void EnsureStopped()
    {
        lock (_sync)
        {
            _watcher?.Dispose();
            _watcher = null;
        }
    }

    /// <summary>
    /// Handlers run on the watcher's own threads, outside the lock, and only request a run one
    /// second later.
    /// </summary>
    private void OnChanged(object sender, FileSystemEventArgs e) => updateScheduler.Schedule(TimeSpan.FromSeconds(1));
}
