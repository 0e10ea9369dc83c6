using Oblatix.CyveTor.Shared.AsyncHelpers;

namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// The settings file (CyraRelSettings.json). It holds the global layer only: bootstrap keys such as
/// the database and web host, and everything else until the database is initialised.
/// </summary>
public sealed class SettingsFileUpdater : ISettingsSource
{
    private readonly string _path;
    private readonly bool _createDirectory;
    private readonly AsyncLock _lock = new();
    private DynamicSettings _settings = DynamicSettings.Empty;
    private DateTime _loadedWriteTime = DateTime.MinValue;

    /// <param name="createDirectory">Whether a commit creates the file's folder when it is missing.</param>
    public SettingsFileUpdater(string path, bool createDirectory)
    {
        _path = path;
        _createDirectory = createDirectory;
    }

    public IGlobalAppSettingsSnapshot GetSnapshot() => new GlobalAppSettingsSnapshot(Read());

    public async Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(CancellationToken cancellationToken = default)
    {
        var handle = await _lock.LockAsync(cancellationToken).ConfigureAwait(false);
        return new GlobalAppSettingsUpdater(DynamicSettings.Empty, Read(), WriteAsync, handle);
    }

    public DynamicSettings Get(SettingsScope scope) => scope == SettingsScope.Global ? Read() : DynamicSettings.Empty;

    public Task SaveAsync(SettingsScope scope, DynamicSettings settings, CancellationToken cancellationToken)
    {
        if (scope != SettingsScope.Global)
            throw new InvalidOperationException($"Settings of scope {scope.Type} {scope.Id} are kept in the database, which is not initialized.");
        return WriteAsync(settings, cancellationToken);
    }

    private DynamicSettings Read()
    {
        lock (_path)
        {
            // The file is read again only when it changed on disk, e.g. written by the setup wizard.
            var writeTime = File.Exists(_path) ? File.GetLastWriteTimeUtc(_path) : DateTime.MinValue;
            if (writeTime != _loadedWriteTime)
            {
                _settings = writeTime == DateTime.MinValue ? DynamicSettings.Empty : new DynamicSettings(File.ReadAllText(_path));
                _loadedWriteTime = writeTime;
            }
            return _settings;
        }
    }

    private async Task WriteAsync(DynamicSettings settings, CancellationToken cancellationToken)
    {
        if (_createDirectory) Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
        await File.WriteAllTextAsync(_path, settings.Serialize(), cancellationToken).ConfigureAwait(false);
        lock (_path)
        {
            _settings = settings;
            _loadedWriteTime = File.GetLastWriteTimeUtc(_path);
        }
    }
}
